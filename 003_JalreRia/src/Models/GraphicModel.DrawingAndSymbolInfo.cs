/*
 * Draws new map shapes interactively and attaches damage-account labels and info pins to tactical
 * symbols held in rectangles. AddShapeAsync awaits shape requests from the thematic map view model
 * in a loop, wraps each geometry in a Graphic with measurement attributes, and adds it to an
 * overlay and to the shared graphic collection list. The deselect and cancel methods share the
 * _editGraphic and _editPointGraphic selection state and reset it before CheckButtonState
 * refreshes the buttons. ChangeTacSymDamageAccount resolves the target graphic, lets
 * ProcessTacSymInfo add or remove the info pin for the remark, and then creates, updates or
 * removes the damage-account text through AddDamageAccountNameToTacticalSymbol. During a restore,
 * new label and pin graphics go only to the caller's list and are not put on the map.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
 
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Symbology;
using System.ComponentModel;
using TCAMShared.Data;
 
using JalreRia.Communication;
using JalreRia.Helpers;
using JalreRia.Data;
using Point = System.Windows.Point;
 
namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it, and exceptions are caught inside and
        /// shown through ErrorMessage instead of being propagated. Each supported shape type takes
        /// its own branch. Most branches keep requesting shapes until loopCount reaches zero or an
        /// awaited request throws.
        /// </summary>
        public async void AddShapeAsync(GeometryTypeEnum geometryShape)
        {
            // Stored before the mode check, so the chosen shape type is remembered even when
            // drawing does not start.
            _curGeometryType = geometryShape;
 
            if (_geometryWorkingMode != GeometryWorkingMode.Draw) // Draw nur im Arbeitsmode Draw ausführen
            {
                return;
            }
 
            // Error details are collected here and reported only after the try block, so the
            // message box is shown outside the catch.
            string errorMessage = null;
            Exception exception = null;
 
            try
            {
                _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;
 
                Geometry myGeometry = null;
                // Upper bound on shapes drawn per call. The loops below normally end earlier, when
                // an awaited editor request throws; a TaskCanceledException is swallowed without
                // any message.
                int loopCount = 999;
                // -1 marks a value that was not measured. Shapes without a length or an area, such
                // as points, keep -1, and it is stored as the text "-1".
                double lineLength = -1.0;
                double polyArea = -1.0;
 
                // Ansicht nach Veränderung aktualisieren
 
                CheckButtonState();
 
                // Text rectangles go to the edit overlay instead of the element overlay, and each
                // drawn rectangle gets a text created inside it.
                if (geometryShape == GeometryTypeEnum.TextRectangleSymbol)
                {
                    while (loopCount > 0)
                    {
                        // The same counter numbers the "TextGraphic_" ids built in
                        // AddDamageAccountNameToTacticalSymbol.
                        _textCount++;
 
                        var editGraphicsOverlay = _pThematicMapViewModel.GetEditGraphicsOverlay();
 
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsRectangleGeometry();
 
                        //Create Rectangle border
                        var rectOutline = BuildRectGraphic(myGeometry, editGraphicsOverlay.ID);
 
                        //Create text in  Rectangle 
                        CreateTextInRectangle(rectOutline);
                        // The viewer is flagged and the measurement display cleared after every
                        // rectangle, not once at the end.
                        IsChangeForViewerAvailable = true;
                        ClearMeasure();
 
                        _logger.Debug($"AddShapeAsync.geometryShape: {geometryShape.ToString()}");
 
                        loopCount--;
                    }
                    // Reached only when the loop counts down to zero; an exception from an awaited
                    // request skips this call and goes straight to the catch blocks.
                    CancelEditor();
                    return;
                }
 
                if (geometryShape == GeometryTypeEnum.CircleSymbol)
                {
                    var elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                    while (loopCount > 0)
                    {
                        Graphic curGraphic = new Graphic();
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsPointGeometry();
 
                        MapPoint mp = myGeometry as MapPoint;
 
                        // The CircleInfo is seeded with 0 and the picked point; the input window
                        // returns the values the circle geometry is built from.
                        var circleInfo = new CircleInfo(0, mp);
 
                        circleInfo = _mainViewModel.ShowCircleInputWindow(circleInfo, true);
 
                        Polygon circleGeom = CreateCircleGeometry(circleInfo);
                        // When no circle geometry comes back, nothing is drawn and loopCount is
                        // not decremented, so the loop asks for another point.
                        if (circleGeom != null)
                        {
                            CreateCircleGraphics(circleInfo, circleGeom, geometryShape.ToString(), elementGraphicsOverlay);
 
                            ClearMeasure();
                            IsChangeForViewerAvailable = true;
 
                            _logger.Debug($"AddShapeAsync.geometryShape: {geometryShape.ToString()}");
                            loopCount--;
                        }
                    }
                    CancelEditor();
                    return;
                }
 
                // Line segments are drawn once per call instead of in a loop. The graphic goes to
                // the edit overlay, AddPropagationClub gets the stored mouse-down and mouse-up
                // positions, and the model switches back to select mode.
                if (geometryShape == GeometryTypeEnum.LineSegmentSymbol)
                {
                    myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsLineSegmentGeometry();
                    Graphic curGraphic = new Graphic();
 
                    curGraphic.Symbol = _graphicSymbol.GetEditLineSymbol();
 
                    curGraphic.Geometry = myGeometry;
                    var lineGraphicsOverlay = _pThematicMapViewModel.GetEditGraphicsOverlay();
                    if (lineGraphicsOverlay != null && curGraphic != null) {
                        lineGraphicsOverlay.Graphics.Add(curGraphic);
                    }
                   
                    AddPropagationClub(_firstMouseDownPos4DrawAndEdit, _mouseUpPos);
                    ClearMeasure();
                    _logger.Debug($"AddShapeAsync.geometryShape: {geometryShape.ToString()}");
                    ChangeToSelectMode();
                    IsChangeForViewerAvailable = true;
                    return;
                }
 
                // The hazard plate is drawn through the mouse events, like the three-point arrow.
                if (geometryShape == GeometryTypeEnum.Arrow3PointSymbol || geometryShape == GeometryTypeEnum.HazardPlate)
                {
                    return;
                }
 
                // This overlay's ID is stamped on every graphic as "GraphicsOverlayId", so the
                // owning overlay can later be looked up from the graphic, as
                // ChangeTacSymDamageAccount does for label graphics.
                GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                var identityGraphicsOverlayId = graphicsOverlay.ID;
                            
                while (loopCount > 0)
                {
                    Graphic myGraphic = new Graphic();
 
                    // Each branch awaits the matching editor request and picks the symbol.
                    // Line-like shapes measure geodesic length and closed shapes measure geodesic
                    // area; the units appended below are m and m².
                    if (geometryShape == GeometryTypeEnum.PointSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsPointGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetPointSymbol(SimpleMarkerStyle.Circle);
                        
                    }
                    else if (geometryShape == GeometryTypeEnum.PolylineSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsPolylineGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetPolylineSymbol();
                        lineLength = GeometryEngine.GeodesicLength(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.PolygonSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsPolygonGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetPolygonSymbol();
                        polyArea = GeometryEngine.GeodesicArea(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.Rectangle2PointSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsRectangleGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetRectangleSymbol();
                        polyArea = GeometryEngine.GeodesicArea(myGeometry);
                    }                   
                    else if (geometryShape == GeometryTypeEnum.FreehandSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsFreehandGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetFreehandSymbol();
                        lineLength = GeometryEngine.GeodesicLength(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.ArrowSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsArrowGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetArrowSymbol();
                        polyArea = GeometryEngine.GeodesicArea(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.TriangleSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsTriangleGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetTriangleSymbol();
                        polyArea = GeometryEngine.GeodesicArea(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.EllipseSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsEllipseGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetEllipseSymbol();
                        polyArea = GeometryEngine.GeodesicArea(myGeometry);
                    }
                    else if (geometryShape == GeometryTypeEnum.DistanceLineSymbol)
                    {
                        myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsLineSegmentGeometry();
                        myGraphic.Symbol = _graphicSymbol.GetLineSegmentSymbol();
                        lineLength = GeometryEngine.GeodesicLength(myGeometry);
                    }
                    // The measurement display is cleared after the geometry has been received and
                    // before the graphic is stored.
                    ClearMeasure();
                    myGraphic.Geometry = myGeometry;
                    // Attributes.Add cannot hit an existing key, because myGraphic is created
                    // fresh in each iteration.
                    myGraphic.Attributes.Add("GraphicsOverlayId", identityGraphicsOverlayId);
                    myGraphic.Attributes.Add("GeometryType", geometryShape.ToString());
                    // N2 follows the current culture, so under an English culture a lineLength of
                    // 1234.5 becomes "1,234.50 m". The -1 default is stored as "-1" with no unit,
                    // and 0 also gets no unit.
                    String linLen = lineLength.ToString();
                    if (lineLength > 0) linLen = lineLength.ToString("N2") + " m";
                    String polArea = polyArea.ToString();
                    if (polyArea > 0) polArea = polyArea.ToString("N2") + " m²";
                    myGraphic.Attributes.Add("Length", linLen);
                    myGraphic.Attributes.Add("Area", polArea);

                    // The graphic is added to the overlay for display and, when the view model's
                    // collection list exists, to that list as well.
                    graphicsOverlay.Graphics.Add(myGraphic);
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null && myGraphic != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Add(myGraphic);
                    }
 
                    IsChangeForViewerAvailable = true;
 
                    _logger.Debug($"AddShapeAsync.geometryShape: {geometryShape.ToString()}");
                    loopCount--;
                }
                // Skipped when an awaited request throws, because control then jumps to the catch
                // blocks.
                CancelEditor();
            }
            catch (TaskCanceledException)
            {
                // Ok
            }
            catch (Exception exp)
            {
                // Only the shape name goes into the message; the exception itself is passed
                // separately to ErrorMessage.
                errorMessage = $"(geometryShape={geometryShape.ToString()})";
                exception = exp;
            }
 
            if (errorMessage != null)
            {
                ErrorMessage.Instance.Show("Die Geometrie konnte nicht gezeichnet werden " + errorMessage + ".", "DrawingShape", exception);
            }
        }
 
        /// <summary>
        /// Finishes point editing only while the edit point graphic is still selected, and
        /// refreshes the button state in every case.
        /// </summary>
        private void DeselectEditingPoint()
        {
            if (_editPointGraphic != null && _editPointGraphic.IsSelected)
            {
                FinishEditingPointGraphic();
            }
            CheckButtonState();
        }
 
        /// <summary>
        /// Both dialog outcomes, OK and Cancel, end the point edit in the same way.
        /// </summary>
        protected void EigenschaftDialogOKFunc(object sender, EventArgs e)
        {
            DeselectEditingPoint();
        }
        protected void EigenschaftDialogCancelFunc(object sender, EventArgs e)
        {
            DeselectEditingPoint();
        }
        private void SelectAngleDialogCancelFunc(object sender, EventArgs e)
        {
            DeselectEditingPoint();
        }
 
 
        /// <summary>
        /// Stops the editor, makes the edit graphic visible and unselected and drops the reference
        /// to it, then clears the whole selection through DeselectGraphic.
        /// </summary>
        public void CancelEditingShape()
        {
            CancelEditor();
            // Clearing IsSelected first means DeselectEditingGraphic treats _editGraphic as
            // unselected, so its visibility is reset and the reference dropped here.
            if (_editGraphic != null)
            {
                _editGraphic.IsSelected = false;
                _editGraphic.IsVisible = true;
                _editGraphic = null;
            }
            DeselectGraphic();
        }
        /// <summary>
        /// The edit graphic is reset and released only while it is still selected; an unselected
        /// edit graphic keeps its reference.
        /// </summary>
        private void DeselectEditingGraphic()
            {
                if (_editPointGraphic != null && _editPointGraphic.IsSelected)
                {
                    FinishEditingPointGraphic();
                }
                if (_editGraphic != null && _editGraphic.IsSelected)
                {
                    _editGraphic.IsSelected = false;
                    _editGraphic.IsVisible = true;
                    _editGraphic = null;
                }
                CheckButtonState();
            }
 
        /// <summary>
        /// Hides all borders, ends any point or graphic edit, empties _curSelection and flags a
        /// change for the viewer, in that order.
        /// </summary>
        public void DeselectGraphic()
        {
            HideAllBorders();
 
            DeselectEditingGraphic();
 
            _curSelection.Clear();
            CheckButtonState();
 
            IsChangeForViewerAvailable = true;
        }
 
        /// <summary>
        /// Opens the properties dialog for the selected tactical symbol and passes the current
        /// damage-account label text so the dialog can show it. A selected edit point graphic takes
        /// precedence over a selected edit graphic.
        /// </summary>
        public void ShowTakSymEigenschaften(object sender, RoutedEventArgs e)
        {
            if (_mainViewModel.TacticalSymbolBorderVisibility == Visibility.Visible)
            {
                _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;
            }
 
            // The model is registered with the connector before any dialog opens, even when
            // nothing is selected.
            TecBOSTCPConnector.BrironixConnector.SetGraphicModel(this);
 
            Graphic selectedGraphic = null;
            if (_editPointGraphic != null && _editPointGraphic.IsSelected)
            {
                selectedGraphic = _editPointGraphic;
            }
            else if (_editGraphic != null && _editGraphic.IsSelected)
            {
                selectedGraphic = _editGraphic;
            }
 
            if (selectedGraphic != null)
            {
                // Only graphics that carry a SymbolInRectangle attribute open the dialog; for any
                // other selection the method does nothing more.
                if (selectedGraphic.Attributes["SymbolInRectangle"] != null) // mehrere Taktische Zeichen zulassen 24.05.2022
                {
                    SymbolInRectangle symbolInRectangle = (SymbolInRectangle)selectedGraphic.Attributes["SymbolInRectangle"];
 
                    var symbolGraphicId = (string)selectedGraphic.Attributes["SymbolGraphicId"];
 
                    // Stays empty when the symbol has no label or the label's symbol is not a
                    // TextSymbol.
                    string vorhAbrVerlust = "";
                    if (symbolInRectangle.DamageAccountTextGraphic != null)
                    {
                        var textSymbol = symbolInRectangle.DamageAccountTextGraphic.Symbol as TextSymbol;
                        if (textSymbol != null)
                        {
                            vorhAbrVerlust = textSymbol.Text;
                        }
                    }
                    ShowEigenschaftenDialog(selectedGraphic, vorhAbrVerlust);
                }
            }
        }
 
        /// <summary>
        /// With a null graphic, the method falls back to the selected edit point graphic and then
        /// to the selected edit graphic. Only rectangle symbols that have a picture graphic are
        /// changed. DeselectEditingGraphic runs at the end in every case, whether or not anything
        /// changed.
        /// </summary>
        public void ChangeTacSymDamageAccount(Graphic graphic, string damageAccountId, string damageAccountName, string kurzBezeichnung, string bemerkung, 
            bool onlyDamageAccount, bool isRestore, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            if (graphic == null)
            {
                if (_editPointGraphic != null && _editPointGraphic.IsSelected)
                {
                    graphic = _editPointGraphic;
                }
                else if (_editGraphic != null && _editGraphic.IsSelected)
                {
                    graphic = _editGraphic;
                }
            }
 
 
            if (graphic != null)
            {
                // Taktischers Zeichen im Rechteck, dann den Vorhaltet-Abrieb-Verlust und Bemerkung eingeben
 
                if (graphic.Attributes["SymbolInRectangle"] != null) // mehrere Taktische Zeichen zulassen 24.05.2022
                {
                    // The attribute is compared as a string, so it must hold exactly the enum name
                    // of RectangleSymbol.
                    if (graphic.Attributes["GeometryType"].ToString() == GeometryTypeEnum.RectangleSymbol.ToString())
                    {
                        SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
 
                        if (symbolInRectangle != null && symbolInRectangle.PictureGraphic != null)
                        {
 
                            // The remark is handled first, adding or removing the info pin, before
                            // the label is touched.
                            ProcessTacSymInfo(symbolInRectangle, bemerkung, onlyDamageAccount, isRestore, graphics, graphicsOverlay);
 
                            // Vorhaltetabrieb-Verlust einstellen
 
                            if (!String.IsNullOrWhiteSpace(damageAccountId) || !String.IsNullOrWhiteSpace(kurzBezeichnung))
                            {
                                // A label is wanted when either an id or a short name is given.
                                // The first call creates it, and later calls edit the existing
                                // label in place.
                                if (symbolInRectangle.DamageAccountTextGraphic == null)
                                {
                                    // The new label shows the short name when one is given and the
                                    // damage-account name otherwise; the returned graphic is null
                                    // if creation failed.
                                    var damageAccountTextGraphic = AddDamageAccountNameToTacticalSymbol(symbolInRectangle.PictureGraphic, damageAccountName, damageAccountId,
                                        kurzBezeichnung, isRestore, graphics, graphicsOverlay);
                                    symbolInRectangle.DamageAccountTextGraphic = damageAccountTextGraphic;
                                }
                                else
                                {
                                    // An existing label shows the damage-account name when an id
                                    // is given and the short name otherwise; with id "7", name
                                    // "Alpha" and short name "A", it shows "Alpha". The id and
                                    // name attributes change only when an id is given.
                                    var kurzName = kurzBezeichnung;
                                    if (!String.IsNullOrWhiteSpace(damageAccountId)) kurzName = damageAccountName;
 
                                    var damageAccountTextGraphic = symbolInRectangle.DamageAccountTextGraphic;
 
                                    var textSymbol = damageAccountTextGraphic.Symbol as TextSymbol;
                                    if (textSymbol != null)
                                    {
                                        textSymbol.Text = kurzName;
                                    }
                                    if (!String.IsNullOrWhiteSpace(damageAccountId))
                                    {
                                        GraphicsUtil.SetGraphicAttributeNullSafe(damageAccountTextGraphic, "DamageAccountId", damageAccountId);
                                        GraphicsUtil.SetGraphicAttributeNullSafe(damageAccountTextGraphic, "DamageAccountName", damageAccountName);
                                    }
                                }
                            }
                            else if (symbolInRectangle.DamageAccountTextGraphic != null)
                            {
                                // With neither an id nor a short name, an existing label is taken
                                // off the map, out of the collection list and away from the
                                // rectangle, and the rectangle's "Kurzbezeichnung" attribute is
                                // dropped.
                                var damageAccTxtGraphic = symbolInRectangle.DamageAccountTextGraphic;
 
                                string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(damageAccTxtGraphic, "GraphicsOverlayId");
                                // The overlay comes from the label's own GraphicsOverlayId
                                // attribute and replaces the overlay passed in.
                                graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                                if (graphicsOverlay != null)
                                {
                                    graphicsOverlay.Graphics.Remove(damageAccTxtGraphic);
                                }
 
                                if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                                {
                                    _pThematicMapViewModel.GetGraphicCollectionList().Remove(damageAccTxtGraphic);
                                }
 
 
                                symbolInRectangle.RectGraphic.Attributes.Remove("Kurzbezeichnung");
                                symbolInRectangle.DamageAccountTextGraphic = null;
                            }
                        }
                    }
                    // The tactical symbol border is collapsed for any symbol graphic, including
                    // ones that are not rectangle symbols.
                    if (_mainViewModel.TacticalSymbolBorderVisibility == Visibility.Visible)
                    {
                        _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;
                    }
                   
                   
                }
 
 
            }
            DeselectEditingGraphic();
        }
 
        /// <summary>
        /// Places a text label to the right of the symbol picture at its top edge and returns it.
        /// Returns null when an exception is caught and reported.
        /// </summary>
        private Graphic AddDamageAccountNameToTacticalSymbol(Graphic symbolGraphic, string damageAccountName, string damageAccountId,
            string kurzbezeichnung, bool isRestore, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            string errorMessage = null;
            Exception exception = null;
            Graphic textGraphic = null;
 
            try
            {
                _textCount++;
 
                // Falls back to the element overlay when none is given, and that overlay's ID is
                // written onto the label.
                if (graphicsOverlay == null)
                {
                    graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                }
 
                double pictureSymbolRight = symbolGraphic.Geometry.Extent.XMax;
                double pictureSymbolTop = symbolGraphic.Geometry.Extent.YMax;
 
                double arealWidth = _pThematicMapViewModel.GetExtent().XMax;
                double arealLeft = _pThematicMapViewModel.GetExtent().XMin;
                // Despite the name, this is the width of the visible extent in map units.
                double arealWidthInKm = Math.Abs(arealWidth - arealLeft);
 
                // The screen X of the extent's right edge divides that width below. The result is
                // map units per screen point only when the extent's left edge maps to screen X 0.
                MapPoint pointArealRight = new MapPoint(arealWidth, 0, _pThematicMapViewModel.GetSpatialReference());
                Point locArealRight = _pThematicMapViewModel.ConvLocationToScreen(pointArealRight);
 
                // ArealWidthInKm pro ScreenPoint
 
                double screenPointArealWidth = locArealRight.X;
                double symbolWidthInScreenPoint = (symbolGraphic.Symbol as PictureMarkerSymbol).Width;
 
                // SymbolWidthInKm ausrechnen
 
                double symbolWidthInKm = arealWidthInKm / screenPointArealWidth * (symbolWidthInScreenPoint / 2);
                
                // The X offset is half the symbol width in map units. With an extent width of
                // 2000, the right edge at screen X 1000 and a 40-point symbol, the offset is 2000
                // / 1000 * 20 = 40, so the label starts 40 units right of the picture.
                MapPoint textPosPoint = new MapPoint(pictureSymbolRight + symbolWidthInKm, pictureSymbolTop, _pThematicMapViewModel.GetSpatialReference());
 
                // Uses the counter that was incremented above, so labels created one after another
                // get increasing numbers.
                string tmpTextGraphicId = "TextGraphic_" + _textCount.ToString();
 
                double fontsize = 10;
                TextSymbol textSymbol = _graphicSymbol.GetTextSymbol(fontsize);
                if (!String.IsNullOrWhiteSpace(kurzbezeichnung))
                {
                    textSymbol.Text = kurzbezeichnung;
                }
                else
                {
                    textSymbol.Text = damageAccountName;
                }
                textGraphic = new Graphic(textPosPoint, textSymbol);
                // Copying the SymbolInRectangle and its guid ties the label to the same rectangle
                // symbol as the picture.
                textGraphic.Attributes["SymbolInRectangle"] = symbolGraphic.Attributes["SymbolInRectangle"];
                textGraphic.Attributes["SymbolInRectangleGuid"] = symbolGraphic.Attributes["SymbolInRectangleGuid"];
 
                if (!String.IsNullOrWhiteSpace(damageAccountId))
                {
                    textGraphic.Attributes["DamageAccountId"] = damageAccountId;
                    textGraphic.Attributes["DamageAccountName"] = damageAccountName;
                }
                textGraphic.Attributes.Add("TextGraphicId", tmpTextGraphicId);
                textGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
                textGraphic.Attributes.Add("GeometryType", "DamageAccountText");
                // The caller's list receives the label in every case. With isRestore, the label is
                // not put on the overlay or on the collection list here.
                if (graphics != null)
                {
                    graphics.Add(textGraphic);
                }
 
                if (!isRestore)
                {
                    graphicsOverlay.Graphics.Add(textGraphic);
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Add(textGraphic);
                        
                    }
                }
 
 
                IsChangeForViewerAvailable = true;
            }
            catch (TaskCanceledException)
            {
                // Ok
            }
            catch (Exception exp)
            {
                errorMessage = "(geometryShape=DamageAccountName)";
                exception = exp;
            }
 
            if (errorMessage != null)
            {
                ErrorMessage.Instance.Show("Die Geometrie konnte nicht gezeichnet werden " + errorMessage + ".", "DrawingShape", exception);
            }
 
            return textGraphic;
        }
        /// <summary>
        /// Adds or refreshes the info pin when a remark is given. A blank remark removes an
        /// existing pin from the element overlay and from the collection list, except with
        /// onlyDamageAccount, where the pin is left alone.
        /// </summary>
        internal void ProcessTacSymInfo(SymbolInRectangle symbolInRectangle, string Bemerkung, bool onlyDamageAccount, bool isRestore, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            if (symbolInRectangle != null && symbolInRectangle.PictureGraphic != null)
            {
                if (!String.IsNullOrWhiteSpace(Bemerkung))
                {
                    if (symbolInRectangle.InfoSymbolGraphic == null)
                    {
                        AddInfoIconToTacticalSymbol(symbolInRectangle.RectGraphic, symbolInRectangle, isRestore, graphics, graphicsOverlay);
                    }
 
                    string curDateStr = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                    // AddInfoIconToTacticalSymbol is async void and sets InfoSymbolGraphic only
                    // after awaiting the pin image, so a new pin stamps its own time there.
                    GraphicsUtil.SetGraphicAttributeNullSafe(symbolInRectangle.InfoSymbolGraphic, "InfoUpdateTime", curDateStr);
                }
                else if (!onlyDamageAccount && symbolInRectangle.InfoSymbolGraphic != null)
                {
                    var infoIconGraphic = symbolInRectangle.InfoSymbolGraphic;
                    // The element overlay is used here, replacing the overlay passed in.
                    graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                    if (graphicsOverlay != null)
                    {
                        graphicsOverlay.Graphics.Remove(infoIconGraphic);
                    }
 
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(infoIconGraphic);
                    }
 
                    symbolInRectangle.InfoSymbolGraphic = null;
                }
            }
        }
 
        /// <summary>
        /// Places a 20 by 20 pin picture inside the outline's extent, one ZIndex above the symbol
        /// picture, and stores it as the rectangle's InfoSymbolGraphic. Failures are reported
        /// through ErrorMessage and leave the rectangle without a pin.
        /// </summary>
        internal async void AddInfoIconToTacticalSymbol(OutlineGraphic symbolOutlineGraphic, SymbolInRectangle symbolInRectangle, bool isRestore, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            string errorMessage = null;
            Exception exception = null;
            Graphic pictureGraphic = null;
 
            try
            {
                if (graphicsOverlay == null)
                {
                    graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                }
 
                Envelope tmpEnvelope = symbolOutlineGraphic.Geometry.Extent;
                MapPoint tmpPoint = tmpEnvelope.GetCenter();
 
                MapPoint tmpMapPointMin = new MapPoint(tmpEnvelope.XMin, tmpEnvelope.YMin, _pThematicMapViewModel.GetSpatialReference());
                MapPoint tmpMapPointMax = new MapPoint(tmpEnvelope.XMax, tmpEnvelope.YMax, _pThematicMapViewModel.GetSpatialReference());
 
                Point tmpLocationMin = _pThematicMapViewModel.ConvLocationToScreen(tmpMapPointMin);
                Point tmpLocationMax = _pThematicMapViewModel.ConvLocationToScreen(tmpMapPointMax);
 
                double screenWidth = Math.Abs(tmpLocationMax.X - tmpLocationMin.X);
                double screenHeight = Math.Abs(tmpLocationMax.Y - tmpLocationMin.Y);
 
                double posOffParam = 3; // Neg.Verschiebung : 2 = -1/2Width ; 3 = -1/3Width
 
                // The screen size cancels out, so each offset is a third of the extent size. A 300
                // by 120 envelope gives dwx1 = 100 and dwy1 = 40, which places the pin 100 units
                // left of the center and 40 units lower in Y. A zero screen width or height yields
                // NaN.
                double dwx1 = tmpEnvelope.Width  / screenWidth * (screenWidth / posOffParam);
                double dwy1 = tmpEnvelope.Height / screenHeight * (screenHeight / posOffParam);
 
                Geometry myGeometry = new MapPoint(tmpPoint.X - dwx1, tmpPoint.Y - dwy1, 
                    _pThematicMapViewModel.GetSpatialReference());
 
                PictureMarkerSymbol pictureSymbol = new PictureMarkerSymbol();
 
                pictureSymbol.Width = 20;
                pictureSymbol.Height = 20;
 
                // The image comes from the application's resources, and loading it is awaited
                // before the graphic is built.
                Uri pinnedUri = new Uri("pack://application:,,,/Resources/Images/" + "PinnedItem_32x.png");
                await pictureSymbol.SetSourceAsync(pinnedUri);
 
                var zIndex = symbolInRectangle.PictureGraphic.ZIndex;
 
                pictureGraphic = new Graphic(myGeometry, pictureSymbol);
                // One level above the symbol picture, so the pin is drawn on top of it.
                pictureGraphic.ZIndex = zIndex + 1;
                pictureGraphic.Attributes["SymbolInRectangle"] = symbolOutlineGraphic.Attributes["SymbolInRectangle"];
                pictureGraphic.Attributes["SymbolInRectangleGuid"] = symbolOutlineGraphic.Attributes["SymbolInRectangleGuid"];
                pictureGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
                pictureGraphic.Attributes.Add("GeometryType", "InfoIcon");
                // Stamped at creation; ProcessTacSymInfo restamps it whenever a remark is saved.
                pictureGraphic.Attributes["InfoUpdateTime"] = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
 
                // The same restore rule as for the damage-account label applies: with isRestore,
                // only the caller's list gets the pin.
                if (graphics != null)
                {
                    graphics.Add(pictureGraphic);
                }
 
                if (!isRestore)
                {
                    graphicsOverlay.Graphics.Add(pictureGraphic);
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Add(pictureGraphic);
                    }
                }
 
                // Set only after the awaited image load succeeds. If an exception is thrown
                // earlier, the rectangle keeps its previous pin reference.
                symbolInRectangle.InfoSymbolGraphic = pictureGraphic;
 
                IsChangeForViewerAvailable = true;
            }
            catch (TaskCanceledException)
            {
                // Ok
            }
            catch (Exception exp)
            {
                errorMessage = $"(geometryShape=InfoIcon)";
                exception = exp;
            }
 
            if (errorMessage != null)
            {
                ErrorMessage.Instance.Show("Die Geometrie konnte nicht gezeichnet werden " + errorMessage + ".", "DrawingShape", exception);
            }
        }
    }
}
