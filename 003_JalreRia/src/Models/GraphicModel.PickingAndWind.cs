/*
 * Links tactical-symbol graphics to damage accounts, picks graphics on mouse-down, redraws
 * wind-linked propagation clubs and runs interactive edits of outline boxes. A selected graphic's
 * "SymbolInRectangle" attribute holds a SymbolInRectangle whose DamageAccountTextGraphic carries
 * the DamageAccountId and DamageAccountName attributes. Removing a link takes that text graphic
 * out of its overlay and out of the graphic collection list. Opening or creating an account sends
 * BrironixConnector either the stored id or the icon file name. In Move mode, MouseDown hit-tests
 * the element overlay, and ShowSelectedForMoveMode adds the picked graphic's group members to the
 * shared _curSelection. Both edit methods hide the outline while the editor runs, restore it in
 * finally and then call ProcessNextEditGraphic.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TCAMShared.Data;
using static JalreRia.Communication.TecBOSTCPConnector;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.ViewModels;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlinks the damage account from the currently selected _editGraphic; when no edit
        /// graphic is selected it does nothing, not even deselecting.
        /// </summary>
        public void RemoveDamageAccount(object sender, RoutedEventArgs e)
        {
            if (_editGraphic != null && _editGraphic.IsSelected)
            {
                if (_editGraphic.Attributes["SymbolInRectangle"] != null)
                {
                    SymbolInRectangle symbolInRectangle = (SymbolInRectangle)_editGraphic.Attributes["SymbolInRectangle"];
                    // A link exists only when the symbol has a text graphic that still carries a
                    // DamageAccountId; otherwise the method skips straight to deselection.
                    if (symbolInRectangle != null && symbolInRectangle.DamageAccountTextGraphic != null && symbolInRectangle.DamageAccountTextGraphic.Attributes["DamageAccountId"] != null)
                    {
                        Graphic damageAccountTextGraphic = symbolInRectangle.DamageAccountTextGraphic;
                        string damageAccountName = GraphicsUtil.GetGraphicAttributeNullSafe(damageAccountTextGraphic, "DamageAccountName");
                        // If the text shown equals the stored account name, the text graphic
                        // exists only for the link and is deleted entirely; if the text differs
                        // (for example text "B2" with name "A1"), the graphic stays and only its
                        // account attributes are stripped. The text graphic's symbol must be a
                        // TextSymbol for this comparison.
                        if ((damageAccountTextGraphic.Symbol as TextSymbol).Text == damageAccountName)
                        {
                            // The text graphic records the id of the overlay it was drawn on, so
                            // it can be removed from that overlay even when it is not the element
                            // overlay.
                            string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(damageAccountTextGraphic, "GraphicsOverlayId");
                            GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                            if (graphicsOverlay != null)
                            {
                                graphicsOverlay.Graphics.Remove(damageAccountTextGraphic);
                            }
                            // The graphic is removed from both the overlay and the collection
                            // list, so it is neither drawn nor picked up by later scans of the
                            // list.
                            if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                            {
                                _pThematicMapViewModel.GetGraphicCollectionList().Remove(damageAccountTextGraphic);
                            }
                            // Kurzbezeichnung is removed from the rectangle graphic together with
                            // the link, and the reference is nulled, so a later
                            // ShowCreateDamageAccount finds no id and sends a select request
                            // instead of an open request.
                            symbolInRectangle.RectGraphic.Attributes.Remove("Kurzbezeichnung");
                            symbolInRectangle.DamageAccountTextGraphic = null;
                        }
                        else
                        {
                            damageAccountTextGraphic.Attributes.Remove("DamageAccountName");
                            damageAccountTextGraphic.Attributes.Remove("DamageAccountId");
                        }
                    }
                }
                // This runs whether or not a link was found, so the selection and border UI are
                // reset after every removal attempt.
                DeselectEditingGraphic();
                HideAllBorders();
            }
        }

        /// <summary>
        /// Works like RemoveDamageAccount but for a given graphic, which must not be null. The text
        /// is removed from the overlay it was drawn on, and deselection always runs, even when nothing was
        /// linked.
        /// </summary>
        public void RemoveDamageAccountGraphic(Graphic graphic)
        {
            if (graphic.Attributes["SymbolInRectangle"] != null)
            {
                SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
                if (symbolInRectangle != null && symbolInRectangle.DamageAccountTextGraphic != null && symbolInRectangle.DamageAccountTextGraphic.Attributes["DamageAccountId"] != null)
                {
                    Graphic damageAccountTextGraphic = symbolInRectangle.DamageAccountTextGraphic;
                    string damageAccountName = GraphicsUtil.GetGraphicAttributeNullSafe(damageAccountTextGraphic, "DamageAccountName");
                    if ((damageAccountTextGraphic.Symbol as TextSymbol).Text == damageAccountName)
                    {
                        string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(damageAccountTextGraphic, "GraphicsOverlayId");
                        GraphicsOverlay elementGraphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                        if (elementGraphicsOverlay != null)
                        {
                            elementGraphicsOverlay.Graphics.Remove(damageAccountTextGraphic);
                        }
                        if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                        {
                            _pThematicMapViewModel.GetGraphicCollectionList().Remove(damageAccountTextGraphic);
                        }
                        symbolInRectangle.RectGraphic.Attributes.Remove("Kurzbezeichnung");
                        symbolInRectangle.DamageAccountTextGraphic = null;
                    }
                    else
                    {
                        damageAccountTextGraphic.Attributes.Remove("DamageAccountName");
                        damageAccountTextGraphic.Attributes.Remove("DamageAccountId");
                    }
                }
            }
            DeselectEditingGraphic();
            HideAllBorders();
        }

        /// <summary>
        /// Picks the selected point graphic first and falls back to the selected edit graphic, so a
        /// selected point graphic wins when both are selected; with neither selected, only the
        /// model registration happens.
        /// </summary>
        public void ShowCreateDamageAccount(object sender, RoutedEventArgs e)
        {
            // The model is handed to BrironixConnector before any request is sent.
            BrironixConnector.SetGraphicModel(this);
            Graphic graphic = null;
            if (_editPointGraphic != null && _editPointGraphic.IsSelected)
            {
                graphic = _editPointGraphic;
            }
            else if (_editGraphic != null && _editGraphic.IsSelected)
            {
                graphic = _editGraphic;
            }
            if (graphic != null)
            {
                // Stays null unless a linked text graphic with a DamageAccountId is found; null
                // selects the select request branch below.
                string schadenkontoID = null;
                if (graphic.Attributes["SymbolInRectangle"] != null)
                {
                    SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
                    if (symbolInRectangle != null && symbolInRectangle.DamageAccountTextGraphic != null)
                    {
                        schadenkontoID = (string)symbolInRectangle.DamageAccountTextGraphic.Attributes["DamageAccountId"];
                    }
                }
                // The icon file name is read even when an id exists, but it is used only in the
                // select branch; a graphic without IconFileName passes null there.
                string taktischesZchFilename = (string)graphic.Attributes["IconFileName"];
                // An existing link opens that account by id; without one, the connector is asked
                // to select an account for the symbol identified by its icon file name.
                if (schadenkontoID != null)
                {
                    BrironixConnector.SendOpenSchadenkontoRequest(schadenkontoID);
                }
                else
                {
                    BrironixConnector.SendSelectSchadenkontoRequest(taktischesZchFilename);
                }
            }
        }

        /// <summary>
        /// Same decision as ShowCreateDamageAccount but for a given graphic, so it does not depend
        /// on the edit selection; a null graphic still registers the model but sends nothing.
        /// </summary>
        public void ShowOrCreateDamageAccount(Graphic graphic)
        {
            BrironixConnector.SetGraphicModel(this);
            if (graphic != null)
            {
                string schadenkontoID = null;
                if (graphic.Attributes["SymbolInRectangle"] != null)
                {
                    SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
                    if (symbolInRectangle != null && symbolInRectangle.DamageAccountTextGraphic != null)
                    {
                        schadenkontoID = (string)symbolInRectangle.DamageAccountTextGraphic.Attributes["DamageAccountId"];
                    }
                }
                string taktischesZchFilename = (string)graphic.Attributes["IconFileName"];
                if (schadenkontoID != null)
                {
                    BrironixConnector.SendOpenSchadenkontoRequest(schadenkontoID);
                }
                else
                {
                    BrironixConnector.SendSelectSchadenkontoRequest(taktischesZchFilename);
                }
            }
        }

        /// <summary>
        /// Collapses the tactical-symbol, common-object and point/polygon/line borders. Each
        /// property is changed only when it is currently Visible, so a Hidden value stays Hidden.
        /// CheckButtonState runs every time.
        /// </summary>
        internal void HideAllBorders()
        {
            if (_mainViewModel.TacticalSymbolBorderVisibility == Visibility.Visible)
            {
                _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;
            }
            if (_mainViewModel.CommonObjectBorderVisibility == Visibility.Visible)
            {
                _mainViewModel.CommonObjectBorderVisibility = Visibility.Collapsed;
            }
            if (_mainViewModel.PointPolygonLineBorderVisibility == Visibility.Visible)
            {
                _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
            }
            CheckButtonState();
        }
        /// <summary>
        /// The async void mouse handler records the press, then branches on _geometryWorkingMode.
        /// Draw mode accumulates line length, Edit mode only records the press, and Move mode picks
        /// graphics by hit test.
        /// </summary>
        private async void MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
            Point screenPoint = _pThematicMapViewModel.GetScreenPoint(e);
            // The raw screen position is stored in every mode, before any branch returns.
            _firstMouseDownScreenPos = screenPoint;
            if (_geometryWorkingMode == GeometryWorkingMode.Draw)
            {
                // (-1, -1) marks that no earlier click exists. The first click only stores its
                // position. Each later click adds the map distance from the previous click, so
                // clicks at A, B and C give |AB| + |BC| in _tempLineLength.
                if (_firstMouseDownPos4DrawAndEdit.X != -1.0 && _firstMouseDownPos4DrawAndEdit.Y != -1.0)
                {
                    MapPoint locationFirst = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit);
                    MapPoint locationSec = _pThematicMapViewModel.ConvScreenToLocation(screenPoint);
                    _tempLineLength += DoCalculateDistance(locationFirst, locationSec);
                }
                // The current point becomes the start for the next segment's distance.
                _firstMouseDownPos4DrawAndEdit = screenPoint;
            }
            else
            {
                if (_geometryWorkingMode == GeometryWorkingMode.Edit)
                {
                    return;
                }
                else if (_geometryWorkingMode == GeometryWorkingMode.Move)
                {
                    // A selection made from the graphic list sets this flag. Returning here keeps
                    // that selection from being replaced by a map hit test.
                    if (_isSelectFromGraphicList)
                    {
                        return;
                    }
                    // The previous edit is completed and everything is unselected before the new
                    // hit test, so the old selection never mixes with the new hit.
                    CompleteEditingAndUnselectAll();
                    Graphic hitGraphic = null;
                    // At most MAX_SELECTABLE_GRAPHICS graphics of the element overlay are returned
                    // for this point.
                    IEnumerable<Graphic> result = await _pThematicMapViewModel.GraphicsOverlayHitTestAsyncWithPoint(_pThematicMapViewModel.GetElementGraphicsOverlay(), screenPoint, MAX_SELECTABLE_GRAPHICS);
                    if (result != null && result.ToList().Count > 0)
                    {
                        List<Graphic> hitGraphics = result.ToList();
                        // A single hit is selected directly. Two or more hits are passed together
                        // to ShowHitGraphics with the click position.
                        if (hitGraphics.Count == 1)
                        {
                            hitGraphic = hitGraphics.ElementAt(0);
                            if (hitGraphic != null)
                            {
                                ShowSelectedForMoveMode(hitGraphic, screenPoint);
                            }
                        }
                        else
                        {
                            ShowHitGraphics(hitGraphics, screenPoint);
                        }
                    }
                    else
                    {
                        GraphicsOverlay elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                        // When the point hit test finds nothing, TryHitLine gets a second chance
                        // at the same point. If that also misses, the click switches to pan mode.
                        hitGraphic = TryHitLine(screenPoint, elementGraphicsOverlay);
                        if (hitGraphic != null)
                        {
                            ShowSelectedForMoveMode(hitGraphic, screenPoint);
                        }
                        else
                        {
                            ChangeToPanMode();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the one graphic in a list because ShowAllSelected works on collections. Errors are
        /// shown in a message box and not rethrown, so callers continue after a failure.
        /// </summary>
        internal void ShowSelectedGraphic(Graphic hitGraphic)
        {
            try
            {
                List<Graphic> selection = new List<Graphic>();
                selection.Add(hitGraphic);
                ShowAllSelected(selection);
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Bei der Auswahl der Geometrien ist ein Fehler aufgetreten.", "ShowSelectedGraphic", ex);
            }
        }

        /// <summary>
        /// Stores the new wind, then re-aims and redraws every propagation club that is linked to
        /// the wind. A club's graphics share one PropagationClubGuid, so the dictionary keeps only
        /// the first graphic found per guid. For example, three graphics with guid G yield one
        /// entry and at most one redraw.
        /// </summary>
        internal void ChangeWindDirection(Wind sWind)
        {
            try
            {
                // The wind is stored before any check, so it is updated even when no club is
                // redrawn or the direction is Wind.WINDSTILL.
                _selectedWind = sWind;
                GraphicCollection graphicCollectionList = _pThematicMapViewModel.GetGraphicCollectionList();
                Dictionary<string, PropagationClub> propagationClubs = new Dictionary<string, PropagationClub>();
                List<Graphic> drawnGraphics = null;
                List<Graphic> linkedGraphics = new List<Graphic>();
                string graphicsOverlayId;
                GraphicsOverlay graphicsOverlay = null;
                // Candidates are only collected in this loop. The list is modified afterwards, in
                // the second loop, because changing a collection while enumerating it would throw.
                foreach (Graphic graphic in graphicCollectionList)
                {
                    if (GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GeometryType") == GeometryTypeEnum.PropagationClub.ToString()
                        && graphic.Attributes["PropagationClub"] != null && graphic.Attributes["PropagationClubGuid"] != null)
                    {
                        string key = graphic.Attributes["PropagationClubGuid"].ToString();
                        if (!propagationClubs.ContainsKey(key))
                        {
                            graphicsOverlayId = graphic.Attributes["GraphicsOverlayId"].ToString();
                            graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                            PropagationClub propagationClub = (PropagationClub)graphic.Attributes["PropagationClub"];
                            propagationClubs.Add(key, propagationClub);
                            // A club is redrawn only if it is marked LinkToWind and a wind with a
                            // direction other than WINDSTILL is set. Clubs without the flag are
                            // still recorded in the dictionary, so later graphics with the same
                            // guid are skipped.
                            if (propagationClub != null && propagationClub.LinkToWind && _selectedWind != null && _selectedWind.DirectionValue != Wind.WINDSTILL)
                            {
                                linkedGraphics.Add(graphic);
                            }
                        }
                    }
                }
                if (linkedGraphics.Count <= 0)
                {
                    return;
                }
                foreach (Graphic linkedGraphic in linkedGraphics)
                {
                    // Each club is redrawn into the overlay its old graphic came from, found
                    // through its GraphicsOverlayId.
                    graphicsOverlayId = linkedGraphic.Attributes["GraphicsOverlayId"].ToString();
                    graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                    PropagationClub propagationClub = (PropagationClub)linkedGraphic.Attributes["PropagationClub"];
                    if (!propagationClub.LinkToWind || _selectedWind == null || _selectedWind.DirectionValue == Wind.WINDSTILL)
                    {
                        continue;
                    }
                    string id = linkedGraphic.Attributes["PropagationClubGuid"].ToString();
                    // The wind direction value becomes the club's angle, and the club is rebuilt
                    // from it before drawing.
                    propagationClub.AngleDirection = _selectedWind.DirectionValue;
                    _propagationClubVM.RebuildPropagationClub(propagationClub);
                    // The old graphic is passed to DeletePropagationClubGraphic before the rebuilt
                    // club is drawn, so its removal happens before any new graphic is added.
                    DeletePropagationClubGraphic(linkedGraphic);
                    drawnGraphics = new List<Graphic>();
                    // A fresh list per club collects the newly drawn graphics. These graphics are
                    // then added to both the overlay and the collection list, keeping the two in
                    // step.
                    _propagationClubVM.DrawPropagationClub(propagationClub, id, isDraw: true, GeometryTypeEnum.PropagationClub.ToString(), null, drawnGraphics, graphicsOverlayId);
                    GraphicsUtil.AddGraphicsToGraphicsOverlay(graphicsOverlay, drawnGraphics);
                    _pThematicMapViewModel.GetGraphicCollectionList().AddRange(drawnGraphics);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Bei der Auswahl der Geometrien ist ein Fehler aufgetreten.", "ShowSelectedGraphic", ex);
            }
        }

        /// <summary>
        /// Sets the flag that makes later Move-mode MouseDown calls return early. This method does
        /// not reset the flag.
        /// </summary>
        internal void ShowSelectedForMoveModeFromGraphicList(Graphic hitGraphic, Point screenPoint)
        {
            _isSelectFromGraphicList = true;
            ShowSelectedForMoveMode(hitGraphic, screenPoint);
        }

        internal void ShowSelectedForMoveMode(Graphic hitGraphic, Point screenPoint)
        {
            // (-1, -1) means there is no screen position, and then nothing is selected.
            if (screenPoint.X == -1.0 && screenPoint.Y == -1.0)
            {
                return;
            }
            // Both the draw/edit start and the move start are set to this point, so a following
            // drag measures from where the selection happened.
            _firstMouseDownPos4DrawAndEdit = screenPoint;
            _firstMouseDownPos4Move = screenPoint;
            // Holds the graphic only when it is an OutlineGraphic, and null otherwise.
            _hitGroupingBox = hitGraphic as OutlineGraphic;
            ShowSelectedGraphic(hitGraphic);
            // Only the first matching group kind is added, checked in this order:
            // PropagationClubGuid, HazardPlate, TextInRectangle, CircleInfo, SymbolInRectangle.
            // For example, a graphic carrying both PropagationClubGuid and HazardPlate gets only
            // its club members. The Contains checks keep _curSelection free of duplicates, so the
            // group moves as one.
            if (hitGraphic.Attributes["PropagationClubGuid"] != null)
            {
                string guid = hitGraphic.Attributes["PropagationClubGuid"].ToString();
                List<Graphic> propClubMembers = FindAllPropClubMembers(hitGraphic, guid);
                if (propClubMembers.Count > 0)
                {
                    foreach (Graphic member in propClubMembers)
                    {
                        if (!_curSelection.Contains(member))
                        {
                            _curSelection.Add(member);
                        }
                    }
                }
            }
            else if (hitGraphic.Attributes["HazardPlate"] != null)
            {
                List<Graphic> hazardPlateMembers = FindAllHazardPlateMembers(hitGraphic);
                if (hazardPlateMembers.Count > 0)
                {
                    foreach (Graphic member in hazardPlateMembers)
                    {
                        if (!_curSelection.Contains(member))
                        {
                            _curSelection.Add(member);
                        }
                    }
                }
            }
            else if (hitGraphic.Attributes["TextInRectangle"] != null)
            {
                List<Graphic> textInRectangleMembers = FindAllTextInRectangleMembers(hitGraphic);
                if (textInRectangleMembers.Count > 0)
                {
                    foreach (Graphic member in textInRectangleMembers)
                    {
                        if (!_curSelection.Contains(member))
                        {
                            _curSelection.Add(member);
                        }
                    }
                }
            }
            else if (hitGraphic.Attributes["CircleInfo"] != null)
            {
                List<Graphic> circleInfoMembers = FindAllCircleInfoMembers(hitGraphic);
                if (circleInfoMembers.Count > 0)
                {
                    foreach (Graphic member in circleInfoMembers)
                    {
                        if (!_curSelection.Contains(member))
                        {
                            _curSelection.Add(member);
                        }
                    }
                }
            }
            else
            {
                // A graphic with none of these attributes stays selected on its own.
                if (hitGraphic.Attributes["SymbolInRectangle"] == null)
                {
                    return;
                }
                List<Graphic> symbolInRectangleMembers = FindAllSymbolInRectangleMembers(hitGraphic);
                if (symbolInRectangleMembers.Count <= 0)
                {
                    return;
                }
                foreach (Graphic member in symbolInRectangleMembers)
                {
                    if (!_curSelection.Contains(member))
                    {
                        _curSelection.Add(member);
                    }
                }
            }
        }

        /// <summary>
        /// Allows the editor to move, rotate and scale the outline while keeping its aspect ratio,
        /// but never to change vertices.
        /// </summary>
        private async void EditTacticalSymbolAndTextAsync()
        {
            HideAllBorders();
            _editPointGraphic.Attributes["GeometryType"].ToString();
            // This return comes before the try block, so neither the finally cleanup nor
            // ProcessNextEditGraphic runs when there is no outline geometry.
            if (_editOutlineGraphic == null || _editOutlineGraphic.Geometry == null)
            {
                return;
            }
            Geometry resultGeometry = _editOutlineGraphic?.Geometry;
            EditorConfiguration editorConfiguration = _pThematicMapViewModel.EditorGetEditorConfiguration();
            editorConfiguration.AllowAddVertex = false;
            editorConfiguration.AllowDeleteVertex = false;
            editorConfiguration.AllowMoveGeometry = true;
            editorConfiguration.AllowMoveVertex = false;
            editorConfiguration.AllowRotateGeometry = true;
            editorConfiguration.AllowScaleGeometry = true;
            editorConfiguration.MaintainAspectRatio = true;
            try
            {
                Envelope extentBefore = _editOutlineGraphic.Geometry.Extent;
                Tuple<double, double> wAndH = _editOutlineGraphic.GetWidthAndHeightScreen();
                _ = wAndH.Item1;
                _ = wAndH.Item2;
                OutlineGraphic editOutlineGraphic = _editOutlineGraphic;
                // The outline is hidden while the editor shows its own copy, and made visible
                // again in finally.
                editOutlineGraphic.IsVisible = false;
                // A null editor result falls back to the geometry from before the edit, so the
                // outline never ends up without geometry.
                resultGeometry = (await _pThematicMapViewModel.EditorEditGeometryAsync(editOutlineGraphic.Geometry)) ?? resultGeometry;
                _editOutlineGraphic.Geometry = resultGeometry;
                _editOutlineGraphic.IsSelected = false;
                Envelope envelope = _editOutlineGraphic.Geometry.Extent;
                if (_editPointGraphic != null)
                {
                    envelope.IsEqual(extentBefore);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Die Geometrie konnte nicht bearbeitet werden.", "EditShape", ex);
            }
            finally
            {
                // Restores visibility, clears the edit reference and finishes the point graphic,
                // whatever way the edit ended inside the try block.
                if (_editOutlineGraphic != null)
                {
                    _editOutlineGraphic.IsVisible = true;
                    _editOutlineGraphic = null;
                    FinishEditingPointGraphic();
                }
            }
            ProcessNextEditGraphic();
        }

        /// <summary>
        /// Allows the group outline box only to be moved. The other graphics in the box are then
        /// moved, rotated and re-framed to follow it.
        /// </summary>
        private async void EditGroupOutlineBoxAsync()
        {
            HideAllBorders();
            Exception exception = null;
            Geometry resultGeometry = _editOutlineGraphic?.Geometry;
            EditorConfiguration editorConfiguration = _pThematicMapViewModel.EditorGetEditorConfiguration();
            editorConfiguration.AllowAddVertex = false;
            editorConfiguration.AllowDeleteVertex = false;
            editorConfiguration.AllowMoveGeometry = true;
            editorConfiguration.AllowMoveVertex = false;
            editorConfiguration.AllowRotateGeometry = false;
            editorConfiguration.AllowScaleGeometry = false;
            editorConfiguration.MaintainAspectRatio = false;
            try
            {
                if (_editOutlineGraphic != null && _editOutlineGraphic.Geometry != null)
                {
                    Envelope extentBefore = _editOutlineGraphic.Geometry.Extent;
                    MapPoint oldCenter = _editOutlineGraphic.Geometry.Extent.GetCenter();
                    OutlineGraphic editOutlineGraphic = _editOutlineGraphic;
                    editOutlineGraphic.IsVisible = false;
                    resultGeometry = (await _pThematicMapViewModel.EditorEditGeometryAsync(editOutlineGraphic.Geometry)) ?? resultGeometry;
                    Envelope mapExtent = _pThematicMapViewModel.GetExtent();
                    Envelope resultExtent = resultGeometry.Extent;
                    double resultWidth = resultExtent.Width;
                    double resultHeight = resultExtent.Height;
                    double mapWidth = mapExtent.Width;
                    double mapHeight = mapExtent.Height;
                    // A result as wide or as tall as the current map extent, or larger, is
                    // discarded. For example, a map 1000 units wide and a result 1200 wide keep
                    // the old geometry. Returning here still runs the finally cleanup but skips
                    // the error display and ProcessNextEditGraphic below.
                    if (resultWidth >= mapWidth || resultHeight >= mapHeight)
                    {
                        return;
                    }
                    _editOutlineGraphic.Geometry = resultGeometry;
                    _editOutlineGraphic.IsSelected = false;
                    // Group members are moved only when the box's extent actually changed.
                    if (!_editOutlineGraphic.Geometry.Extent.IsEqual(extentBefore))
                    {
                        Tuple<MapPoint, MapPoint, MapPoint, MapPoint, double, double> outlineBoxVertexTuple = GetOutlineBoxVertexTuple(_editOutlineGraphic);
                        MapPoint firstVertex = outlineBoxVertexTuple.Item1;
                        MapPoint secondVertex = outlineBoxVertexTuple.Item2;
                        _ = outlineBoxVertexTuple.Item5;
                        _ = outlineBoxVertexTuple.Item6;
                        double angle = GetAngle(firstVertex, secondVertex);
                        // The offset runs from the old box center to the new first vertex. For
                        // example, a center at (100, 200) and a vertex at (130, 190) give xOffset
                        // 30 and yOffset -10.
                        double xOffset = firstVertex.X - oldCenter.X;
                        double yOffset = firstVertex.Y - oldCenter.Y;
                        _hitGroupingBox = null;
                        // The box graphic itself is included, so it is transformed together with
                        // its contents.
                        List<Graphic> graphicsInGroupingBox = GetGraphicsInGroupingBox(_editOutlineGraphic, includeBoxGraphic: true);
                        if (graphicsInGroupingBox.Count > 0)
                        {
                            List<Graphic> groupedGraphics = graphicsInGroupingBox;
                            // The order matters: the group is moved, the move is finished without
                            // the propagation clubs, everything is rotated by the angle from the
                            // first two vertices, and only then are the clubs updated with the
                            // same center, vertex and angle and the outline box refit.
                            MovingGraphics(groupedGraphics, xOffset, yOffset);
                            MapPoint currentCenter = oldCenter;
                            MapPoint firstPt = firstVertex;

                            MovingFinished(groupedGraphics, currentCenter, firstPt, withPropagationClub: false);
                            RotateGraphicsAtCenter(groupedGraphics, angle);
                            UpdatePropagationClubs(groupedGraphics, currentCenter, firstPt, angle);
                            UpdateOutlineBoxGraphic(_editOutlineGraphic, groupedGraphics);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The exception is kept until after finally, so the outline is restored and
                // selections are cleared before the message is shown.
                exception = ex;
            }
            finally
            {
                if (_editOutlineGraphic != null)
                {
                    _editOutlineGraphic.IsVisible = true;
                    _editOutlineGraphic = null;
                    // Clears the selection on every overlay and empties _curSelection, so no group
                    // member stays selected after the edit.
                    foreach (GraphicsOverlay graphicsOverlay in (System.Collections.ObjectModel.Collection<GraphicsOverlay>)_pThematicMapViewModel.GetGraphicsOverlayCollection())
                    {
                        graphicsOverlay.ClearSelection();
                    }
                    _curSelection.Clear();
                }
            }
            if (exception != null)
            {
                ErrorMessage.Instance.Show("Die Geometrie konnte nicht bearbeitet werden.", "EditShape", exception);
            }
            // Continues with the next pending edit graphic, unless the size check above returned
            // early.
            ProcessNextEditGraphic();
        }
    }
}
