/*
 * Handles mouse work on the thematic map's element graphics: picking graphics by hit test,
 * selecting them, and starting, finishing or moving edits according to the current
 * GeometryWorkingMode. The constructor registers MouseDown, MouseUp and MouseDoubleClick with the
 * map view model, and MouseUp does most of the work by branching on the mode: Draw, Select, Edit
 * or Move. A hit test that returns several parts is reduced to the graphics that stand for whole
 * elements and to selected grouping boxes; a single result is selected at once, and any other
 * count opens the graphic list window. The handlers share the edit graphics, the current
 * selection, the grouping box dictionaries and the first mouse-down positions, which use (-1, -1)
 * to mean that no press is recorded. Finishing an edit resets these and sets
 * IsChangeForViewerAvailable, which also records the time of the change for FCP.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using System.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TCAMShared.Data;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;
using System.Windows.Input;
using Prism.Commands;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region 상수

        /// <summary>
        /// Passed as the result limit to the point hit tests in TryHitGraphicAsync and in Edit-mode
        /// MouseUp, so one click returns at most this many graphics.
        /// </summary>
        private const int MAX_SELECTABLE_GRAPHICS = 1000;

        private const double toMilesConversion = 0.0006213700922;

        public const string SHOW_SELECTED_GRAPHICS_NAVIGATION_PARAMETER = "ShowSelectedGraphics";

        #endregion

        #region 멤버 변수

        /// <summary>
        /// Created in the constructor and exposed read-only through GraphicSymbolVM.
        /// </summary>
        private GraphicSymbol _graphicSymbol;

        //마우스 드래그에 의한 move 및 edit 시작지점
        private System.Windows.Point _firstMouseDownPos4DrawAndEdit;
        /// <summary>
        /// (-1, -1) means no move press is recorded. Move-mode MouseUp moves graphics only when
        /// both coordinates differ from -1. The position is reset after each move and in
        /// CompleteEditingAction.
        /// </summary>
        private System.Windows.Point _firstMouseDownPos4Move;

        //마우스를 Up한 지점.
        private System.Windows.Point _mouseUpPos;

        //마우스 Drag 상태에서 선택된 graphic들
        private List<Graphic> _curSelection;

        private Dictionary<string, List<string>> _groupingBoxHierarchyDict;

        //동일한 그룹군을 갖는 Graphic list Dictionary
        private Dictionary<string, List<Graphic>> _groupIdToGraphicListDict;

        //그룹
        private Dictionary<string, OutlineGraphic> _groupKeyToGroupingBoxGraphicDict;

        /// <summary>
        /// Grouping boxes chosen by CheckSelectedGroups. ShowHitGraphics adds these boxes to its
        /// candidates, and UnselectAllGraphics empties the dictionary through
        /// ClearCurrentSelectedGroupingBoxes.
        /// </summary>
        private Dictionary<string, OutlineGraphic> _curSelectedGroupingBoxDict;


        private bool _isMovingInSymbol;
        /// <summary>
        /// While this is true in Select mode, UnselectAllElements keeps the existing selection, so
        /// a new click adds to it instead of replacing it.
        /// </summary>
        private bool _isCtrlDown;
        /// <summary>
        /// MouseUp resets this in its finally block, so it goes back to false even when the handler
        /// throws or returns early.
        /// </summary>
        private bool _isMouseDown;
        /// <summary>
        /// Set when the model is built and refreshed only through the IsChangeForViewerAvailable
        /// setter when it receives true.
        /// </summary>
        private DateTime _lastChangeTimeForViewer = DateTime.Now; // 2022.10.6 : FCP에 연속 신호 방지를 위해 조절
        /// <summary>
        /// CompleteEditingAndUnselectAll writes this field directly, which does not update
        /// _lastChangeTimeForViewer.
        /// </summary>
        private bool _isChangeForViewerAvailable;

        //마지막 FCP에 보낸 Bounding box
        private Border _shapeObjectBorder;
        private Envelope _lastExtent;
        private SymbolInRectangle _lastAddedSymbol;
        private TextInRectangle _lastAddedText;
        private string _lastDamageAccountId;
        private string _lastDamageAccountName;

        /// <summary>
        /// The graphic being worked on. MouseDoubleClick reads its attributes to choose an editor.
        /// In modes other than Edit and Select, CompleteEditingAction deselects it, shows it and
        /// drops the reference.
        /// </summary>
        private Graphic _editGraphic;
        private Graphic _editPointGraphic;
        private int _lastMaxZIndex;
        private int _lastMinZIndex;
        private Wind _selectedWind;

        /// <summary>
        /// In Edit mode, a click inside this graphic's extent finishes editing, just as a click on
        /// _editGraphic does.
        /// </summary>
        private OutlineGraphic _editOutlineGraphic;

        private GeometryTypeEnum _curGeometryType;

        /// <summary>
        /// MouseUp branches on this value; the setter also refreshes the button states.
        /// </summary>
        private GeometryWorkingMode _geometryWorkingMode;

        private PropagationClubViewModel _propagationClubVM;

        /// <summary>
        /// Filled by the Edit-mode hit tests in MouseUp, and set to null before a new hit test when
        /// the editor is not active.
        /// </summary>
        private Graphic _nextEditGraphic;

        /// <summary>
        /// When set, Move-mode MouseUp moves the graphics inside this box instead of _curSelection,
        /// provided the box contains any.
        /// </summary>
        private OutlineGraphic _hitGroupingBox;

        /// <summary>
        /// Cleared after each move and in CompleteEditingAction.
        /// </summary>
        private bool _isSelectFromGraphicList;

        //마우스 클릭과 관련된 변수
        private Point _firstMouseDownScreenPos;

        private double _tempLineLength;

        /// <summary>
        /// Passed to CreateHazardPlate when a Draw-mode drag passes the size threshold.
        /// </summary>
        private HazardPlate _tempDangerSign;

        private int _textCount;

        //마우스 포지션의 좌표계
        private CoordSysEnum _coordAtMouseCoordSys = CoordSysEnum.Tokyo_Mercator;

        /// <summary>
        /// While true, a Select-mode click skips the hit test. MouseUp clears it at the end of each
        /// normal run, and CompleteEditingAction clears it as well.
        /// </summary>
        private bool _isAddingTacticalSymbol;

        private string _tacticalSymbolRoot;

        private PThematicMapViewModel _pThematicMapViewModel;

        private PMainViewModel _mainViewModel;

        #endregion
        #region 프로퍼티

        internal GraphicSymbol GraphicSymbolVM { get { return _graphicSymbol; } }

        /// <summary>
        /// 키보드의 Ctrl키를 누른 상태 체크
        /// </summary>
        public bool IsCtrlDown
        {
            get { return _isCtrlDown; }
            set { _isCtrlDown = value; }
        }

        /// <summary>
        /// IsMouseDown
        /// </summary>
        public bool IsMouseDown
        {
            get { return _isMouseDown; }
            set { _isMouseDown = value; }
        }

        /// <summary>
        /// Read-only view of when a change was last marked as available for FCP.
        /// </summary>
        public DateTime LastChangeTimeForViewer { get => _lastChangeTimeForViewer; } // 2022.10.6 : FCP에 연속 신호 방지를 위해 조절

        /// <summary>
        /// FCP에 보내질 수 있는 상황인지
        /// </summary>
        public bool IsChangeForViewerAvailable
        {
            get { return _isChangeForViewerAvailable; }
            // Only a value of true refreshes the timestamp; setting false leaves the last time as
            // it was.
            set
            {
                _isChangeForViewerAvailable = value;
                if (value) _lastChangeTimeForViewer = DateTime.Now; // 2022.10.6 : FCP에 연속 신호 방지를 위해 조절
            }
        }

        /// <summary>
        /// 피해원.화세 분석 도형 객체의 Bounding Box 도형이 표현된 객체
        /// </summary>
        public Border ShapeObjectBorder
        {
            get { return _shapeObjectBorder; }
            set { _shapeObjectBorder = value; }
        }

        /// <summary>
        /// 전술심볼 경로
        /// </summary>
        public string TSRoot { get => _tacticalSymbolRoot; set => _tacticalSymbolRoot = value; }
        public Envelope LastExtent { 
            get => _lastExtent; 
            set => _lastExtent = value; 
        }
        public SymbolInRectangle LastAddedSymbol { 
            get => _lastAddedSymbol; 
            set => _lastAddedSymbol = value; }

        public TextInRectangle LastAddedText { get => _lastAddedText; set => _lastAddedText = value; }

        public string LastDamageAccountId { 
            get => _lastDamageAccountId; 
            set => _lastDamageAccountId = value; 
        }

        public string LastDamageAccountName
        {
            get => _lastDamageAccountName;
            set => _lastDamageAccountName = value;
        }

        /// <summary>
        /// 작업이 진행중인 graphic
        /// </summary>
        public Graphic EditGraphic { get => _editGraphic; set => _editGraphic = value; }

        public Graphic EditPointGraphic { get => _editPointGraphic; set => _editPointGraphic = value; }

        /// <summary>
        /// 편집할 풍화세 아이템
        /// </summary>
        public Wind SelectedWind { get => _selectedWind; set => _selectedWind = value; }

        public GeometryTypeEnum CurrentGeometryType { get => _curGeometryType; set => _curGeometryType = value; }
        public GeometryWorkingMode GeoWorkingMode
        {
            get
            {
                return _geometryWorkingMode;
            }

            // The mode is stored before CheckButtonState runs, so the button states are computed
            // from the new mode.
            set
            {
                _geometryWorkingMode = value;

                CheckButtonState();

                _logger.Debug("set GeoWorkingMode: " + _geometryWorkingMode.ToString());
            }
        }

        public PropagationClubViewModel PropagationClubVM { get => _propagationClubVM; }

        #endregion

        #region 생성자/소멸자

        /// <summary>
        /// GraphicModel 생성자
        /// </summary>
        /// <param name="mainViewModel"></param>
        /// <param name="pThematicMapViewModel"></param>
        internal GraphicModel(PMainViewModel mainViewModel, PThematicMapViewModel pThematicMapViewModel)
        {
            // Both view models are stored first, because the PropagationClubViewModel below and
            // the handler registrations depend on _pThematicMapViewModel.
            _pThematicMapViewModel = pThematicMapViewModel;
            _mainViewModel = mainViewModel;

            _curSelection = new List<Graphic>();
            _groupingBoxHierarchyDict = new Dictionary<string, List<string>>();
            _groupIdToGraphicListDict = new Dictionary<string, List<Graphic>>();
            _groupKeyToGroupingBoxGraphicDict = new Dictionary<string, OutlineGraphic>();
            _curSelectedGroupingBoxDict = new Dictionary<string, OutlineGraphic>();
            // (-1, -1) marks each position as unset until a press or release records one.
            _firstMouseDownPos4DrawAndEdit = new System.Windows.Point(-1, -1);
            _firstMouseDownPos4Move = new System.Windows.Point(-1, -1);
            _mouseUpPos = new System.Windows.Point(-1, -1);

            _graphicSymbol = new GraphicSymbol();

            // Receives both the map view model and this model.
            _propagationClubVM = new PropagationClubViewModel(_pThematicMapViewModel, this);

            // After these calls, the map's mouse events are routed into this model's handlers.
            _pThematicMapViewModel.AddMouseDownHandler(MouseDown);
            _pThematicMapViewModel.AddMouseUpHandler(MouseUp);
            _pThematicMapViewModel.AddMouseDoubleClickHandler(MouseDoubleClick);

        }
        #endregion

        #region 이벤트

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region java script 호출 가능한 함수들

        /// <summary>
        /// Fallback used when the overlay hit test returns nothing. It walks the overlay's graphics
        /// in collection order and returns the first one whose extent contains the clicked point,
        /// or null if none does. Because HitGraphic tests the bounding envelope, a line from (0,0)
        /// to (10,10) also counts as hit at (9,1).
        /// </summary>
        private Graphic TryHitLine(System.Windows.Point screenPoint, GraphicsOverlay graphicsOverlay)
        {
            Graphic hitLine = null;

            GraphicCollection lineGraphics = graphicsOverlay.Graphics;

            if (lineGraphics.Count > 0)
            {
                Graphic tempGraphic;

                for (int i = 0; i < lineGraphics.Count; i++)
                {
                    tempGraphic = lineGraphics.ElementAt(i);

                    if (HitGraphic(screenPoint, tempGraphic))
                    {
                        hitLine = tempGraphic;

                        break;
                    }
                }
            }

            return hitLine;
        }

        /// <summary>
        /// Splits hit graphics into two outputs. A graphic with a non-blank GroupKey adds its key
        /// to hitGroupKeyList once. Any other graphic is resolved through AddSelectedGraphicToList
        /// into resultGraphicList. Example: hits {A1 key "A", A2 key "A", P without key} give keys
        /// ["A"] and one result for P. The GroupKey attribute must be a string or null, or the cast
        /// throws.
        /// </summary>
        private void SortSelectedGraphics(List<Graphic> graphics, List<string> hitGroupKeyList, List<Graphic> resultGraphicList)
        {
            string groupKey = null;

            if (graphics.Count > 0)
            {
                foreach (Graphic graphic in graphics)
                {
                    if (!string.IsNullOrWhiteSpace((string)graphic.Attributes["GroupKey"]))
                    {
                        groupKey = graphic.Attributes["GroupKey"].ToString();

                        if (groupKey != null && !hitGroupKeyList.Contains(groupKey))
                        {
                            hitGroupKeyList.Add(groupKey);
                        }
                    }
                    else
                    {
                        AddSelectedGraphicToList(resultGraphicList, graphic);
                    }
                }
            }
        }
        /// <summary>
        /// Turns several hit parts into candidates. Group keys are passed to CheckSelectedGroups,
        /// and the grouping boxes in _curSelectedGroupingBoxDict are then added to the ungrouped
        /// results.
        /// </summary>
        private void ShowHitGraphics(List<Graphic> graphics, System.Windows.Point hitScreenPoint)
        {
            List<Graphic> tempGraphicList = new List<Graphic>();
            List<string> groupKeyList = new List<string>();

            SortSelectedGraphics(graphics, groupKeyList, tempGraphicList);

            if (groupKeyList.Count > 0)
            {
                CheckSelectedGroups(groupKeyList);
                groupKeyList.Clear();
                if (_curSelectedGroupingBoxDict.Count > 0)
                {
                    foreach (OutlineGraphic item in _curSelectedGroupingBoxDict.Values)
                    {
                        tempGraphicList.Add(item);
                    }
                }
            }

            // Exactly one candidate is selected directly; in Edit mode editing starts, and in Move
            // mode the graphic is prepared for moving from the click point. Zero or several
            // candidates clear the current edits and selection and open the list window at the
            // click point.
            if (tempGraphicList.Count == 1)
            {
                ShowSelectedGraphic(tempGraphicList.ElementAt(0));

                if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    DoEditingGraphic();
                }
                else if (_geometryWorkingMode == GeometryWorkingMode.Move)
                {
                    ShowSelectedForMoveMode(tempGraphicList.ElementAt(0), hitScreenPoint);
                }
            }
            else
            {
                ClearAllEditGraphics();

                UnselectAllGraphics();

                _mainViewModel.ShowGraphicListWindow(tempGraphicList, hitScreenPoint);
            }

            CheckButtonState();
        }

        /// <summary>
        /// Maps a hit part to the graphic that stands for its whole element. A PropagationClub maps
        /// to its arc, a HazardPlate to its bounding box, TextInRectangle and SymbolInRectangle to
        /// their rectangle outline, and a Circle to its circle graphic. DamageAccountText and
        /// InfoIcon are never added, and other types are added as they are. The Contains checks
        /// keep one entry per element when several of its parts were hit.
        /// </summary>
        private void AddSelectedGraphicToList(List<Graphic> graphicList, Graphic graphic)
        {
            string elementType = graphic.Attributes["GeometryType"].ToString();

            if (elementType == GeometryTypeEnum.PropagationClub.ToString())
            {
                Graphic arc = FindSelectedArcForPropClub(graphic, false);

                if (!graphicList.Contains(arc))
                {
                    graphicList.Add(arc);
                }
            }
            else if (elementType == GeometryTypeEnum.HazardPlate.ToString())
            {
                if (graphic.Attributes["HazardPlateGuid"] != null)
                {
                    OutlineGraphic outlineGraphic = FindBoundingBoxForHazardPlate(graphic);

                    if (!graphicList.Contains(outlineGraphic))
                    {
                        graphicList.Add(outlineGraphic);
                    }
                }
            }
            else if (elementType == GeometryTypeEnum.TextInRectangle.ToString())
            {
                if (graphic.Attributes["TextInRectangleGuid"] != null)
                {
                    OutlineGraphic rectGraphic = null;

                    // A polygon part is already the rectangle, so it is cast directly; other parts
                    // such as the text are resolved to their rectangle.
                    if (graphic.Geometry.GeometryType != Esri.ArcGISRuntime.Geometry.GeometryType.Polygon)
                    {
                        rectGraphic = FindRectGraphicForText(graphic);
                    }
                    else
                    {
                        rectGraphic = (OutlineGraphic)graphic;
                    }

                    if (!graphicList.Contains(rectGraphic))
                    {
                        graphicList.Add(rectGraphic);
                    }
                }
            }
            else if (elementType == GeometryTypeEnum.Circle.ToString())
            {
                if (graphic.Attributes["CircleInfo"] != null)
                {
                    Graphic circle = FindSelectedCircle(graphic);

                    if (!graphicList.Contains(circle))
                    {
                        graphicList.Add(circle);
                    }
                }
            }
            else if (elementType == GeometryTypeEnum.SymbolInRectangle.ToString())
            {
                if (graphic.Attributes["SymbolInRectangleGuid"] != null)
                {
                    OutlineGraphic rectGraphic = null;

                    if (graphic.Geometry.GeometryType != Esri.ArcGISRuntime.Geometry.GeometryType.Polygon)
                    {
                        rectGraphic = FindRectGraphicForSymbol(graphic);
                    }
                    else
                    {
                        rectGraphic = (OutlineGraphic)graphic;
                    }

                    if (!graphicList.Contains(rectGraphic))
                    {
                        graphicList.Add(rectGraphic);
                    }
                }
            }
            else if (elementType != "DamageAccountText" && elementType != "InfoIcon")
            {
                if (!graphicList.Contains(graphic))
                {
                    graphicList.Add(graphic);
                }
            }
        }

        /// <summary>
        /// Select-mode click handler. It first finishes any edit and clears the selection (unless
        /// Ctrl is held in Select mode), then hit-tests the element overlay. One hit is selected
        /// directly, several go to ShowHitGraphics, and none falls back to TryHitLine. MouseUp
        /// calls this without awaiting it.
        /// </summary>
        private async void TryHitGraphicAsync(object sender, System.Windows.Point screenPoint)
        {
            _logger.Debug("<<<TryHitGraphic");

            CompleteEditingAndUnselectAll();

            GraphicsOverlayCollection goc = _pThematicMapViewModel.GetGraphicsOverlayCollection();

            Graphic hitPolygonOrLine = null;

            IEnumerable<Graphic> graphics = null;

            GraphicsOverlay elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();

            try
            {
                graphics = await _pThematicMapViewModel.GraphicsOverlayHitTestAsyncWithPoint(elementGraphicsOverlay, screenPoint, MAX_SELECTABLE_GRAPHICS);

                if (graphics != null && graphics.ToList().Count > 0)
                {
                    List<Graphic> graphicList = graphics.ToList();

                    if (graphicList.Count == 1)
                    {
                        hitPolygonOrLine = graphicList.ElementAt(0);
                    }
                    else
                    {
                        ShowHitGraphics(graphicList, screenPoint);
                    }
                }
                else
                {
                    hitPolygonOrLine = TryHitLine(screenPoint, elementGraphicsOverlay);
                }
            }
            catch (Exception e)
            {
                // A failed hit test is reported through the error dialog, and the selection code
                // below still runs with hitPolygonOrLine left null.
                ErrorMessage.Instance.Show("Ein Klick auf die Karte konnte nicht verarbeitet werden.", "MapViewTapped", e);
            }


            // Reached only for a single direct hit or a line found by the fallback; the
            // several-hit case was already handled by ShowHitGraphics.
            if (hitPolygonOrLine != null)
            {
                ShowSelectedGraphic(hitPolygonOrLine);

                CheckButtonState();
            }
        }

        /// <summary>
        /// Acts only in Select mode and opens the editor matching the first attribute present on
        /// _editGraphic, checked in this order: PropagationClub, HazardPlate, TextInRectangle.
        /// Checking pan and then selection leaves the selection button checked at the end.
        /// </summary>
        private void MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _logger.Debug(">>MouseDoubleClick");

            if (_geometryWorkingMode != GeometryWorkingMode.Select)
            {
                return;
            }

            if (_editGraphic != null && _editGraphic.Attributes["PropagationClub"] != null)
            {
                EditPropagationClub(_editGraphic);
            }
            else if (_editGraphic != null && _editGraphic.Attributes["HazardPlate"] != null)
            {
                EditHazardPlate(_editGraphic);
            }
            else if (_editGraphic != null && _editGraphic.Attributes["TextInRectangle"] != null)
            {
                EditTextInRectangle(_editGraphic);
            }

            ChangeToPanMode();
            ChangeToSelectMode();
        }

        /// <summary>
        /// Measures the drag as the per-axis distance from the first mouse-down screen position,
        /// then branches on the working mode. Example: a press at (100,100) and a release at
        /// (102,101) give diffX 2 and diffY 1, which Select and Edit treat as a click.
        /// </summary>
        private async void MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Point screenPoint = _pThematicMapViewModel.GetScreenPoint(e);

                double diffX = Math.Abs(screenPoint.X - _firstMouseDownScreenPos.X);
                double diffY = Math.Abs(screenPoint.Y - _firstMouseDownScreenPos.Y);

                if (_geometryWorkingMode == GeometryWorkingMode.Draw)
                {
                    // For a PropagationClub only the release point is recorded here.
                    if (_curGeometryType == GeometryTypeEnum.PropagationClub)
                    {
                        _mouseUpPos = screenPoint;
                    }
                    else if (_curGeometryType == GeometryTypeEnum.HazardPlate)
                    {
                        // Both axes must pass their thresholds. Example: a press at (100,100) and
                        // a release at (110,104) give diffX 10 > 8 but diffY 4, which is not > 5,
                        // so no plate is created.
                        if (diffX > 8 && diffY > 5)
                        {
                            CreateHazardPlate(_tempDangerSign);
                            ClearMeasure();

                            _logger.Debug("MouseUp.HazardPlate added");

                            ChangeToSelectMode();

                            IsChangeForViewerAvailable = true;
                        }
                    }
                }
                else if (_geometryWorkingMode == GeometryWorkingMode.Select)
                {
                    // Only a near-stationary click triggers selection, and not while a tactical
                    // symbol is being added.
                    if (diffX <= 3 && diffY <= 3 && !_isAddingTacticalSymbol)
                    {
                        TryHitGraphicAsync(sender, screenPoint);
                    }
                }
                else if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    GraphicsOverlay elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();

                    // With the editor active, a click inside the edited graphic or its outline
                    // completes the edit. A click elsewhere records the next graphic hit, directly
                    // or through TryHitLine, and completes the edit in every outcome.
                    if (_pThematicMapViewModel.EditorIsActive())
                    {
                        if (diffX <= 3 && diffY <= 3)
                        {
                            if ((_editGraphic != null && HitGraphic(screenPoint, _editGraphic)) ||
                                (_editOutlineGraphic != null && HitGraphic(screenPoint, _editOutlineGraphic)))
                            {
                                CompleteEditing();
                            }
                            else
                            {
                                _nextEditGraphic = await _pThematicMapViewModel.GraphicsOverlayHitTestAsyncWithPoint(elementGraphicsOverlay, screenPoint);

                                if (_nextEditGraphic != null)
                                {
                                    CompleteEditing();
                                }
                                else
                                {
                                    GraphicsOverlay elementGraphicsLayer = _pThematicMapViewModel.GetElementGraphicsOverlay();
                                    _nextEditGraphic = TryHitLine(screenPoint, elementGraphicsLayer);

                                    if (_nextEditGraphic != null)
                                    {
                                        CompleteEditing();
                                    }
                                    else
                                    {
                                        CompleteEditing();
                                    }
                                }
                            }

                        }
                        else
                        {
                            // A drag while editing does nothing. Returning here skips the
                            // _isAddingTacticalSymbol reset below, but the finally block still
                            // clears _isMouseDown.
                            return;
                        }
                    }
                    else
                    {
                        // With no active editor, this starts over: it finishes pending work,
                        // clears the selection and hit-tests again. One hit is selected and
                        // edited, several go to ShowHitGraphics (which starts editing when one
                        // candidate remains), and none falls back to TryHitLine.
                        _nextEditGraphic = null;

                        CompleteEditingAndUnselectAll();

                        IEnumerable<Graphic> graphics = null;
                        Graphic hitPolygonOrLine = null;

                        //Edit 하기 위해 click 시에 polygon Graphic을 체크한다.
                        graphics = await _pThematicMapViewModel.GraphicsOverlayHitTestAsyncWithPoint(elementGraphicsOverlay, screenPoint, MAX_SELECTABLE_GRAPHICS);

                        if (graphics != null && graphics.ToList().Count > 0)
                        {
                            List<Graphic> graphicList = graphics.ToList();

                            if (graphicList.Count == 1)
                            {
                                hitPolygonOrLine = graphicList.ElementAt(0);

                                if (hitPolygonOrLine != null)
                                {
                                    ShowSelectedGraphic(hitPolygonOrLine);

                                    DoEditingGraphic();
                                }

                            }
                            else
                            {
                                ShowHitGraphics(graphicList, screenPoint);
                            }

                        }
                        else
                        {
                            GraphicsOverlay elementGraphicsLayer = _pThematicMapViewModel.GetElementGraphicsOverlay();
                            hitPolygonOrLine = TryHitLine(screenPoint, elementGraphicsLayer);
                            if (hitPolygonOrLine != null)
                            {
                                ShowSelectedGraphic(hitPolygonOrLine);

                                DoEditingGraphic();
                            }
                        }

                    }
                }
                else if (_geometryWorkingMode == GeometryWorkingMode.Move)
                {
                    // A move is applied only when graphics are selected, the editor is not active
                    // and a move press was recorded. Both screen positions are converted to map
                    // points, and MovingFinished receives the whole from/to offset.
                    if (_curSelection.Count > 0)
                    {
                        if (!(_pThematicMapViewModel.EditorIsActive()))
                        {
                            if (_firstMouseDownPos4Move.X != -1 && _firstMouseDownPos4Move.Y != -1)
                            {
                                MapPoint mapPointFrom = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4Move);
                                MapPoint mapPointTo = _pThematicMapViewModel.ConvScreenToLocation(screenPoint);
                                List<Graphic> totalSelection = _curSelection;
                                // Example: if the hit grouping box contains three graphics, those
                                // three move instead of the graphics in _curSelection; an empty
                                // box leaves _curSelection in use.
                                if (_hitGroupingBox != null)
                                {
                                    List<Graphic> graphicsInGroupingBox = GetGraphicsInGroupingBox(_hitGroupingBox, true);
                                    if (graphicsInGroupingBox.Count > 0)
                                    {
                                        totalSelection = graphicsInGroupingBox;
                                    }
                                }
                                MovingFinished(totalSelection, mapPointFrom, mapPointTo, true);
                            }
                        }

                        // Resetting the positions and clearing the selection means the next move
                        // needs a new press and a new selection.
                        _firstMouseDownPos4DrawAndEdit = new System.Windows.Point(-1, -1);
                        _firstMouseDownPos4Move = new System.Windows.Point(-1, -1);

                        if (_isSelectFromGraphicList)
                        {
                            _isSelectFromGraphicList = false;
                        }

                        _curSelection.Clear();

                        CheckButtonState();
                    }
                }

                // The flag lasts for a single release, so the next Select-mode click hit-tests
                // again.
                if (_isAddingTacticalSymbol)
                {
                    _isAddingTacticalSymbol = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and not rethrown to the map's event dispatcher.
                _logger.Warn(ex, "MouseUp failed");
            }
            finally
            {
                _isMouseDown = false;
            }
        }

        /// <summary>
        /// Converts the screen point to a map point and tests it against the graphic's envelope
        /// through GraphicsUtil.WithinEnvelope. A null graphic or geometry counts as not hit.
        /// </summary>
        private bool HitGraphic(System.Windows.Point screenPoint, Graphic graphic)
        {
            bool hit = false;

            if (graphic != null && graphic.Geometry != null)
            {
                MapPoint mapPoint = _pThematicMapViewModel.ConvScreenToLocation(screenPoint);
                Envelope envelope = graphic.Geometry.Extent;

                hit = GraphicsUtil.WithinEnvelope(mapPoint, envelope);
            }

            return hit;
        }

        #endregion


        #region 그래픽 객체를 가지고 작업 하는 함수들

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        private void RaiseNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Pending edits are finished before the selection is cleared, so CompleteEditingAction
        /// still sees the edit graphics. The graphic list window is closed last.
        /// </summary>
        private void CompleteEditingAndUnselectAll()
        {
            CompleteEditingAction();

            UnselectAllElements();

            _isChangeForViewerAvailable = true;

            _mainViewModel.CloseGraphicListWindow();
        }

        /// <summary>
        /// Clears the selection unless Ctrl is held in Select mode, which is what lets Ctrl+click
        /// add to a selection.
        /// </summary>
        private void UnselectAllElements()
        {
            if (_isCtrlDown == false || _geometryWorkingMode != GeometryWorkingMode.Select)
            {
                UnselectAllGraphics();
            }
        }

        /// <summary>
        /// Resets the press positions and the list and symbol flags, then handles each of the three
        /// edit graphics in turn. In Edit mode each one present calls CompleteEditing, which
        /// commits only while the editor can complete. In Select mode they are left untouched. In
        /// other modes each is deselected, made visible and released.
        /// </summary>
        private void CompleteEditingAction()
        {
            _firstMouseDownPos4DrawAndEdit = new System.Windows.Point(-1, -1);
            _firstMouseDownPos4Move = new System.Windows.Point(-1, -1);

            if (_isSelectFromGraphicList)
            {
                _isSelectFromGraphicList = false;
            }

            _isAddingTacticalSymbol = false;

            if (_editGraphic != null)
            {
                if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    CompleteEditing();
                }
                else if (_geometryWorkingMode != GeometryWorkingMode.Select)
                {
                    _editGraphic.IsSelected = false;
                    _editGraphic.IsVisible = true;
                    _editGraphic = null;
                }
            }

            if (_editPointGraphic != null)
            {
                if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    CompleteEditing();
                }
                else if (_geometryWorkingMode != GeometryWorkingMode.Select)
                {
                    _editPointGraphic.IsSelected = false;
                    _editPointGraphic.IsVisible = true;
                    _editPointGraphic = null;
                }
            }

            if (_editOutlineGraphic != null)
            {
                if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    CompleteEditing();
                }
                else if (_geometryWorkingMode != GeometryWorkingMode.Select)
                {
                    _editOutlineGraphic.IsSelected = false;
                    _editOutlineGraphic.IsVisible = true;
                    _editOutlineGraphic = null;
                }
            }
        }

        /// <summary>
        /// Clears the selection on every overlay in the collection, then the current selection, the
        /// selected grouping boxes and the borders, and finally refreshes the buttons so they
        /// reflect an empty selection.
        /// </summary>
        internal void UnselectAllGraphics()
        {
            GraphicsOverlayCollection graphicOverlayCollection = _pThematicMapViewModel.GetGraphicsOverlayCollection();

            foreach (GraphicsOverlay graphicOverlay in graphicOverlayCollection)
            {
                graphicOverlay.ClearSelection();
            }

            _curSelection.Clear();

            ClearCurrentSelectedGroupingBoxes();

            HideAllBorders();

            CheckButtonState();
        }

        /// <summary>
        /// Resets the edit state before cancelling the editor, so edit graphics are released first
        /// in modes other than Edit and Select.
        /// </summary>
        internal void StopEditor()
        {
            CompleteEditingAction();

            CancelEditor();
        }

        /// <summary>
        /// Commits only when the editor reports that it can complete, and marks the change for FCP
        /// with a fresh timestamp. The current selection is cleared and the buttons are refreshed
        /// in either case, and exceptions are logged rather than thrown.
        /// </summary>
        internal void CompleteEditing()
        {
            try
            {
                if (_pThematicMapViewModel.EditorCompleteCanExecute())
                {
                    _pThematicMapViewModel.EditorCompleteExecute();

                    IsChangeForViewerAvailable = true;
                }

                _curSelection.Clear();

                CheckButtonState();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "CompleteEditing failed");
            }
        }

        /// <summary>
        /// 선택 네비게이션으로 화면을 변경한다.
        /// 2022.08(수정함) 
        /// </summary>
        public void ChangeToSelectMode()
        {
            // Switches modes by checking the selection button on the main view model instead of
            // setting GeoWorkingMode here.
            _mainViewModel.SelectionButtonIsChecked = true;
        }

        /// <summary>
        /// PanZoom 네비게이션으로 화면을 변경한다.
        /// </summary>
        public void ChangeToPanMode()
        {
            // Checks the pan/zoom button on the main view model; MouseDoubleClick calls this just
            // before ChangeToSelectMode.
            _mainViewModel.PanZoomButtonIsChecked = true;
        }


        #endregion
    }
}
