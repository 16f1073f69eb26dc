/*
 * Wraps one ArcGIS Runtime MapView and its Map as a bindable view model, so the rest of the
 * program reaches the map, its layers, six named graphics overlays, the sketch editor, hit tests
 * and coordinate conversion through one object. The constructor builds the map, the overlays and
 * the interaction options once, and most other methods are thin calls on that same MapView. After
 * a zoom, UpdateGraphics walks the shared graphic collection and resizes text boxes, hazard plates
 * and tactical symbols from their on-screen size, which GetScreenWidthAndHeight measures in
 * pixels. The view-changing methods share the _isEsriZoomActive flag, so only one of them runs on
 * an instance at a time and calls that arrive meanwhile return at once. CloneMap hands layers,
 * overlays, the graphic collection and the extent to another instance of this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using Prism.Mvvm;
using JalreRia.Helpers;
using JalreRia.Models;
using NLog;
using Geometry = Esri.ArcGISRuntime.Geometry.Geometry;

namespace JalreRia.ViewModels
{
  /// <summary>
  /// Derives from Prism's BindableBase so the property setters raise change notifications through
  /// SetProperty.
  /// </summary>
  public class PThematicMapViewModel : BindableBase
  {
    public const string BASEMAP_ID = "BaseMap";
    public const string OVERVIEWMAP_ID = "OverviewMap";

    /// <summary>
    /// The constructor creates one overlay for each of these IDs, and the Get...Overlay methods
    /// look the overlays up by the same strings, so the ID and the lookup always change together
    /// here.
    /// </summary>
    private const string _ElementGraphicsOverlay = "ElementGraphicsOverlay";
    private const string _EditGraphicsOverlay = "EditGraphicsOverlay";
    private const string _GeocodeResultsOverlay = "GeocodeResultsOverlay";
    private const string _ScaleBarOverlay = "ScaleBarOverlay";
    private const string _CopyrightTextOverlay = "CopyrightTextOverlay";
    private const string _CoordinateByClickOverlay = "CoordinateByClickOverlay";
    /// <summary>
    /// ID of a map layer, not an overlay: CloneMap does not hand it over and SetLayerTransparency
    /// keeps its opacity.
    /// </summary>
    private const string _GraphicsLayer = "GraphicsLayer";
    private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Pause in milliseconds before each of the two steps of ZoomMapViewToScaleAsync(point, scale).
    /// </summary>
    private const int ZOOM_DELAY = 100;
    /// <summary>
    /// Factors handed to MapView.ZoomAsync by the mouse-wheel handler: 0.5 for a negative wheel
    /// delta, 2.0 for any other delta.
    /// </summary>
    private const double ZOOM_IN_FACTOR = 0.5;
    private const double ZOOM_OUT_FACTOR = 2.0;

    private Visibility _pThematicMapVisibility;
    private Map _pMap;
    private GraphicsOverlayCollection _pGraphiceOverlayCollection;
    /// <summary>
    /// Created once here; the constructor wires map, overlays and events to this instance, and
    /// every other method works on it.
    /// </summary>
    private MapView _pThematicMapContent = new MapView();
    /// <summary>
    /// Created on first use by GetGraphicCollectionList, or replaced by SetGraphicCollectionList
    /// when another instance clones into this one.
    /// </summary>
    private GraphicCollection _graphicCollectionList = null;

    /// <summary>
    /// An int rather than a bool so Interlocked.CompareExchange can test and set it in one step;
    /// each zoom method sets it to 1 on entry and back to 0 in its finally block.
    /// </summary>
    private int _isEsriZoomActive = 0; // 0 = inactive, 1 = active

    public MapView PThematicMapContent
    {
      get { return _pThematicMapContent; }
      protected set { SetProperty(ref _pThematicMapContent, value); }
    }

    public Visibility PThematicMapVisibility
    {
      get { return this._pThematicMapVisibility; }
      set { SetProperty(ref this._pThematicMapVisibility, value); }
    }

    public Map PMap
    {
      get { return this._pMap; }
      set { SetProperty(ref this._pMap, value); }
    }

    public GraphicsOverlayCollection PGraphicsOverlayCollection
    {
      get { return this._pGraphiceOverlayCollection; }
      set { SetProperty(ref this._pGraphiceOverlayCollection, value); }
    }


    public PThematicMapViewModel()
    {
      _pMap = new Map() ;
      _pGraphiceOverlayCollection = new GraphicsOverlayCollection();
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _ElementGraphicsOverlay});
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _EditGraphicsOverlay});
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _GeocodeResultsOverlay});
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _ScaleBarOverlay});
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _CopyrightTextOverlay, Opacity = 0.75});
      _pGraphiceOverlayCollection.Add(new GraphicsOverlay() {ID = _CoordinateByClickOverlay});

      // The view uses the same Map and overlay collection objects that PMap and
      // PGraphicsOverlayCollection hand out, so changes made through those properties are what the
      // view shows.
      _pThematicMapContent.Map = _pMap;
      _pThematicMapContent.GraphicsOverlays = _pGraphiceOverlayCollection;
      
      // Sets the coarsest scale the view will zoom out to.
      _pThematicMapContent.MinScale = 140000000;
      // Wheel zoom runs through this class and ZoomMapViewAsync, so it passes the reentrancy
      // check; that is why the built-in wheel zoom is switched off below.
      _pThematicMapContent.MouseWheel += PThematicMapContent_MouseWheel;

      // Users cannot rotate the view; panning works by drag and keyboard, zooming by double tap,
      // keyboard and zoom box, while pinch, stylus, flick and two-finger tap are off.
      Esri.ArcGISRuntime.Controls.RotationOptions rotationOptions = new Esri.ArcGISRuntime.Controls.RotationOptions() { IsEnabled = false };
      _pThematicMapContent.InteractionOptions.RotationOptions = rotationOptions;
      Esri.ArcGISRuntime.Controls.PanOptions panOptions = new Esri.ArcGISRuntime.Controls.PanOptions() { IsEnabled = true, IsDragEnabled = true, IsKeyboardEnabled = true, IsFlickEnabled = false, IsStylusEnabled = false };
      _pThematicMapContent.InteractionOptions.PanOptions = panOptions;
      Esri.ArcGISRuntime.Controls.ZoomOptions zoomOptions = new Esri.ArcGISRuntime.Controls.ZoomOptions() { IsEnabled = true, IsDoubleTappedEnabled = true, IsKeyboardEnabled = true, IsZoomBoxEnabled = true, IsPinchEnabled = false, IsStylusEnabled = false, IsTwoFingerTapEnabled = false, IsMouseWheelEnabled = false }; // IsMouseWheelEnabled=true verhindert MouseWheel-Events
      _pThematicMapContent.InteractionOptions.ZoomOptions = zoomOptions;
    }

    
    /// <summary>
    /// The Add...Handler methods attach outside handlers to events of the wrapped MapView, so
    /// callers never need the control itself.
    /// </summary>
    public void AddMouseUpHandler(MouseButtonEventHandler handler)
    {
      _pThematicMapContent.MouseUp += handler;
    }

    
    public void AddMouseDownHandler(MouseButtonEventHandler handler)
    {
      _pThematicMapContent.MouseDown += handler;
    }


    public void AddMouseMoveHandler(MouseEventHandler handler)
    {
      _pThematicMapContent.MouseMove += handler;
    }


    public void AddMouseDoubleClickHandler(MouseButtonEventHandler handler)
    {
      _pThematicMapContent.MouseDoubleClick += handler;
    }


    public void AddKeyUpHandler(KeyEventHandler handler)
    {
      _pThematicMapContent.KeyUp += handler;
    }


    public void AddKeyDownHandler(KeyEventHandler handler)
    {
      _pThematicMapContent.KeyDown += handler;
    }
    
    public void AddNavigationCompletedHandler(EventHandler handler)
    {
      _pThematicMapContent.NavigationCompleted += handler;
    }

    public void AddTappedHandler(EventHandler<MapViewInputEventArgs> handler)
    {
      _pThematicMapContent.MapViewTapped += handler;
    }


    public bool GetWrapAround()
    {
      return _pThematicMapContent.WrapAround;
    }

    /// <summary>
    /// Positions are relative to the map view control, the coordinates ConvScreenToLocation and the
    /// hit tests work with.
    /// </summary>
    public Point GetScreenPoint(MouseButtonEventArgs e)
    {
      return e.GetPosition(_pThematicMapContent);
    }

    public Point GetScreenPoint(MouseEventArgs e)
    {
      return e.GetPosition(_pThematicMapContent);
    }

    #region Editor

    public double GetActualWidth()
    {
      return _pThematicMapContent.ActualWidth;
    }

    public double GetActualHeight()
    {
      return _pThematicMapContent.ActualHeight;
    }

    #region EditorIsActive

    /// <summary>
    /// Reports whether a sketch in the MapView's editor is in progress.
    /// </summary>
    public bool EditorIsActive()
    {
      return _pThematicMapContent.Editor.IsActive;
    }
    #endregion // EditorIsActive

    #region EditorCompleteExecute

    /// <summary>
    /// Complete and Cancel are the editor's commands; the CanExecute wrappers let callers check
    /// before the Execute wrappers run them with a null parameter.
    /// </summary>
    public bool EditorCompleteCanExecute()
    {
      return _pThematicMapContent.Editor.Complete.CanExecute(null);
    }

    public void EditorCompleteExecute()
    {
      _pThematicMapContent.Editor.Complete.Execute(null);
    }
    #endregion // EditorCompleteExecute

    #region CancelExecute

    public bool EditorCancelCanExecute()
    {
      return _pThematicMapContent.Editor.Cancel.CanExecute(null);
    }

    public void EditorCancelExecute()
    {
      _pThematicMapContent.Editor.Cancel.Execute(null);
    }
    #endregion // CancelExecute

    #region RequestShapeAsync

    /// <summary>
    /// Awaits a point sketch; the as-cast gives null when the returned geometry is not a MapPoint.
    /// </summary>
    public async Task<MapPoint> EditorRequestShapeAsyncAsMapPoint()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Point) as MapPoint;
    }


    /// <summary>
    /// Awaits an envelope sketch; the as-cast gives null when the returned geometry is not an
    /// Envelope.
    /// </summary>
    public async Task<Envelope> EditorRequestShapeAsyncAsEnvelope()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Envelope) as Envelope;
    }


    /// <summary>
    /// The Geometry-returning variants hand back the sketch as the editor returns it, leaving any
    /// type check to the caller.
    /// </summary>
    public async Task<Geometry> EditorRequestShapeAsyncAsRectangleGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Rectangle);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsPointGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Point);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsPolylineGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Polyline);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsPolygonGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Polygon);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsFreehandGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Freehand);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsArrowGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Arrow);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsTriangleGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Triangle);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsEllipseGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Ellipse);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsCircleGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.Circle);
    }


    public async Task<Geometry> EditorRequestShapeAsyncAsLineSegmentGeometry()
    {
      return await _pThematicMapContent.Editor.RequestShapeAsync(DrawShape.LineSegment);
    }
    #endregion // RequestShapeAsync

    #region EditorGetEditorConfiguration

    public EditorConfiguration EditorGetEditorConfiguration()
    {
      return _pThematicMapContent.Editor.EditorConfiguration;
    }
    #endregion // EditorGetEditorConfiguration

    #region EditorEditGeometry

    /// <summary>
    /// Lets the user edit an existing geometry in the editor and returns the edited result.
    /// </summary>
    public async Task<Geometry> EditorEditGeometryAsync(Geometry editGeometry)
    {
      return await _pThematicMapContent.Editor.EditGeometryAsync(editGeometry);
    }
    #endregion // EditorEditGeometry
    #endregion // Editor

    #region CloneMap

    public async Task CloneMap(PThematicMapViewModel toMap)
    {
      // Waits so the source layers are loaded before they are handed over;
      // WaitForLayersLoadedAsync returns at once when there are no layers or the view has no size.
      await WaitForLayersLoadedAsync();
      // Clearing first keeps the target from holding both its old layers and overlays and the ones
      // handed over.
      toMap.ClearMap();
      foreach (var src in _pThematicMapContent.Map.Layers)
      {
        if (src.ID == _GraphicsLayer)  // Das GraphicsOverlay 'Bilder/Zeichnung' soll unabhängig von den restlichen GraphicsOverlays behandelt werden
        {
          continue;
        }
        // The source layer objects are passed on in source order, each added on top of the
        // previous one.
        toMap.AddLayerOnTop(src);
      }

      // Both instances now refer to one graphic collection, so later UpdateGraphics calls on
      // either act on the same graphics.
      toMap.SetGraphicCollectionList(GetGraphicCollectionList());

      // The target's overlays were cleared above, so after this loop its Get...Overlay methods
      // find the source's overlays under the same IDs.
      foreach (var graphicsOverlay in _pThematicMapContent.GraphicsOverlays)
      {
        toMap.PGraphicsOverlayCollection.Add(graphicsOverlay);
      }

      // The extent is applied last, after the target has its layers; a null or zero-area extent
      // makes SetMapViewAsync return false and the target view stays where it was.
      var extent = GetExtent();
      await toMap.SetMapViewAsync(extent);
      _logger.Debug($"PThematicMapViewModel.CloneMap extent={extent?.ToString()},toMap.GetExtent()= {toMap.GetExtent()?.ToString()}");
    }
    #endregion // CloneMap

    #region ClearMap

    /// <summary>
    /// Layers are cleared only when there are some; the overlay collection is cleared in every
    /// case, which also empties PGraphicsOverlayCollection because the view uses that same
    /// collection object.
    /// </summary>
    public void ClearMap()
    {
      if (_pThematicMapContent.Map.Layers != null && _pThematicMapContent.Map.Layers.Count > 0)
      {
        _pThematicMapContent.Map.Layers.Clear();
      }
      _pThematicMapContent.GraphicsOverlays.Clear();
    }
    #endregion // ClearMap

    #region Map

    #region LayerCollection

    /// <summary>
    /// Layer lookups go through PMap, the same Map the view shows.
    /// </summary>
    public Layer GetLayer(string id)
    {
      return PMap.Layers[id];
    }


    public LayerCollection GetLayerCollection()
    {
      return PMap.Layers;
    }


    public void InsertLayerAtPos(int index, Layer item)
    {
      PMap.Layers.Insert(index, item);
    }


    public void AddLayerOnTop(Layer item)
    {
      PMap.Layers.Add(item);
    }


    /// <summary>
    /// Index 0 is the bottom of the layer draw order, so this inserts there while AddLayerOnTop
    /// appends.
    /// </summary>
    public void AddLayerAtBottom(Layer item)
    {
      PMap.Layers.Insert(0, item);
    }


    public void RemoveLayer(string id)
    {
      PMap.Layers.Remove(id);
    }


    public void RemoveLayer(Layer item)
    {
      PMap.Layers.Remove(item);
    }
    #endregion // LayerCollection
    #endregion // Map

    #region Graphics

    /// <summary>
    /// Runs the three post-zoom passes in fixed order over the graphic collection; an exception in
    /// one pass is logged and skips the passes after it. The result is true in every case, so
    /// callers cannot tell from it whether a pass failed.
    /// </summary>
    internal async Task<bool> UpdateGraphics(MapView localMapView)
    {
      try
      {
        // Each pass measures with localMapView when it is given; with null they fall back to this
        // instance's own view.
        var localGraphicCollection = GetGraphicCollectionList();
          UpdateAllTacticalSymbolsAfterZoom(localGraphicCollection, localMapView);
          UpdateAllTextGraphicsAfterZoom(localGraphicCollection, localMapView);
          UpdateAllHazardPlateAfterZoom(localGraphicCollection, localMapView);
      }
      catch (Exception e)
      {
        _logger.Error($"UpdateGraphicObjects: error: {e}");
      }

      return true;
    }

    /// <summary>
    /// Resizes the font of each hazard plate from the on-screen size of its upper element's
    /// rectangle.
    /// </summary>
    private void UpdateAllHazardPlateAfterZoom(GraphicCollection graphicCollection, MapView localMapView)
    {
      // Several graphics can carry the same HazardPlate, so plates are keyed by GuidStr and each
      // one is handled once per pass.
      var dictGuidStr = new Dictionary<string, HazardPlate>();

      if (graphicCollection.Count > 0)
      {
        for (var idx = 0; idx < graphicCollection.Count; idx++)
        {
          var g = graphicCollection.ElementAt(idx);

          if (g == null)
          {
            continue;
          }

          if (g.Attributes["HazardPlate"] != null)
          {
            var currentHazardPlate = (HazardPlate)g.Attributes["HazardPlate"];
            var guidStr = currentHazardPlate.GuidStr;

            // A plate with blank number text in both elements is never added to the dictionary, so
            // it is skipped, and checked again for every graphic that carries it.
            var notEmptyElements = (!string.IsNullOrWhiteSpace(currentHazardPlate.UpperElement.NumberText)) || (!string.IsNullOrWhiteSpace(currentHazardPlate.LowerElement.NumberText));

            if (!dictGuidStr.ContainsKey(guidStr) && notEmptyElements) // Nötig, da diese Methode an 4-5 Stellen aufgerufen wird. Und nur beim ersten mal updaten
            {
              dictGuidStr.Add(guidStr, currentHazardPlate);

              var upperElementGraphic = currentHazardPlate.UpperElement.RectGraphic;
              var screenSize = GetScreenWidthAndHeight(upperElementGraphic.Geometry, localMapView);

              // 0.00001 is the size GetScreenWidthAndHeight returns when the rectangle is at least
              // as large as the view; then the old screen size and font are kept.
              if (screenSize.Width != 0.00001 && screenSize.Height != 0.00001)
              {
                currentHazardPlate.RectWidthScreen = screenSize.Width;
                currentHazardPlate.RectHeightScreen = screenSize.Height;
              
                currentHazardPlate.UpdateHazardPlateTextFontSize();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as the hazard plates, for text boxes; only graphics with a polygon geometry are
    /// measured, since GetScreenWidthAndHeight reads the corners of a polygon.
    /// </summary>
    private void UpdateAllTextGraphicsAfterZoom(GraphicCollection graphicCollection, MapView localMapView)
    {
      var dictGuidStr = new Dictionary<string, TextInRectangle>();

      if (graphicCollection.Count > 0)
      {
        for (var idx = 0; idx < graphicCollection.Count; idx++)
        {
          var g = graphicCollection.ElementAt(idx);

          if (g == null)
          {
            continue;
          }

          if ((g.Attributes["TextInRectangle"] != null) && (g.Geometry.GeometryType == GeometryType.Polygon))
          {
            var currentTextInRectangle = (TextInRectangle)g.Attributes["TextInRectangle"];
            var guidStr = currentTextInRectangle.GuidStr;

            if (!dictGuidStr.ContainsKey(guidStr)) // Nötig, da diese Methode an 4-5 Stellen aufgerufen wird. Und nur beim ersten mal updaten
            {
              dictGuidStr.Add(guidStr, currentTextInRectangle);

              var rectGraphic = currentTextInRectangle.RectGraphic;
              var screenSize = GetScreenWidthAndHeight(rectGraphic.Geometry, localMapView);
              if (screenSize.Width != 0.00001 && screenSize.Height != 0.00001)
              {
                currentTextInRectangle.RectWidthScreen = screenSize.Width;
                currentTextInRectangle.RectHeightScreen = screenSize.Height;
                currentTextInRectangle.ChangeTextFontSizeAfterZoom();
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Verschiebung der Lage-/Schadenkontennamen und Infofenster-Icon bei Zoomen,
    /// da diese an die Ecken für das Symbol gebunden sind
    /// </summary>
    /// <param name="graphicCollection"></param>
    /// <param name="localMapView"></param>
    private void UpdateAllTacticalSymbolsAfterZoom(GraphicCollection graphicCollection, MapView localMapView)
    {
      // Keyed by GuidStr so each symbol is resized, and its attached graphics moved, once per
      // pass.
      var dictGuidStr = new Dictionary<string, SymbolInRectangle>();

      if (graphicCollection.Count > 0)
      {
        for (var idx = 0; idx < graphicCollection.Count; idx++)
        {
          var g = graphicCollection.ElementAt(idx);

          if (g == null)
          {
            continue;
          }

          if (g.Attributes["SymbolInRectangle"] != null)
          {
            var currentSymbolInRectangle = (SymbolInRectangle)g.Attributes["SymbolInRectangle"];
            var guidStr = currentSymbolInRectangle.GuidStr;

            if (!dictGuidStr.ContainsKey(guidStr)) // Nötig, da diese Methode an 4-5 Stellen aufgerufen wird. Und nur beim ersten mal updaten
            {
              dictGuidStr.Add(guidStr, currentSymbolInRectangle);

              var outlineGraphic = currentSymbolInRectangle.RectGraphic;

              var screenSize = GetScreenWidthAndHeight(outlineGraphic.Geometry, localMapView);
              // When the outline is at least as large as the view, the symbol is neither resized
              // nor are its name and info icon moved.
              if (screenSize.Width != 0.00001 && screenSize.Height != 0.00001)
              {
                currentSymbolInRectangle.ChangeSymbolSize(screenSize);

                // Verschieben des Vollnamen für Schadenkonto, um den Breite des Symbols
                if (currentSymbolInRectangle.DamageAccountTextGraphic != null)
                {
                  // The name is placed from the picture graphic's symbol width, while the info
                  // icon below is placed from the outline rectangle.
                  MoveDamageAccountNameForTacticalSymbol(currentSymbolInRectangle.PictureGraphic, currentSymbolInRectangle.DamageAccountTextGraphic, localMapView);
                }

                // move info icon
                if (currentSymbolInRectangle.InfoSymbolGraphic != null)
                {
                  MoveInfoGraphicForTacticalSymbol(outlineGraphic, currentSymbolInRectangle.InfoSymbolGraphic, localMapView);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Verschieben des Vollnamen für Schadenkonto, um den Breite des Symbols
    /// </summary>
    /// <param name="pictureSymbol"></param>
    /// <param name="damageAccountTextGraphic"></param>
    internal void MoveDamageAccountNameForTacticalSymbol(Graphic pictureSymbol, Graphic damageAccountTextGraphic, MapView localMapView)
    {
      // Errors other than cancellation are kept here and shown once after the try block; a
      // TaskCanceledException is dropped without a message.
      string geometryShape = null;
      Exception ex = null;
      try
      {
        if (damageAccountTextGraphic == null)
        {
          return;
        }

        // The text is anchored at the top of the symbol's extent and shifted right from its right
        // edge.
        var pictureSymbolEnvelopeXmax = pictureSymbol.Geometry.Extent.XMax;
        var pictureSymbolEnvelopeYmax = pictureSymbol.Geometry.Extent.YMax;

        var envelope = localMapView != null ? localMapView.Extent : GetExtent();
            
        var envelopeXmax = envelope.XMax;
        var envelopeXmin = envelope.XMin;

        var envelopeWidth = Math.Abs(envelopeXmax - envelopeXmin); // In Degree; Beispiel bei vollständiger Sicht: O: 6875000.0; W: 1320000.0; Abstand = 5555000
        var mapPointLocalXmax = new MapPoint(envelopeXmax, 0, localMapView != null ? localMapView.SpatialReference : GetSpatialReference());

        // The screen X of the view's right edge serves as the view's width in pixels, so
        // envelopeWidth divided by it gives map units per pixel.
        var screenPoint = localMapView != null ? localMapView.LocationToScreen(mapPointLocalXmax) : ConvLocationToScreen(mapPointLocalXmax);
        var widthOfEnvelopeInPixels = screenPoint.X;
        // The symbol must be a PictureMarkerSymbol; any other symbol makes this cast throw, which
        // ends in the error message below.
        var widthOfPictureSymbolInPixels = ((PictureMarkerSymbol)pictureSymbol.Symbol).Width; // 40-182 Pixel

        // Converts half the picture width from pixels to map units. Example: a view 5,555,000
        // units wide over 1,000 pixels gives 5,555 units per pixel, so a 40-pixel symbol shifts
        // the text by 20 × 5,555 = 111,100 units.
        var widthOfEnvelopeToPictureSymbol = envelopeWidth / widthOfEnvelopeInPixels * (widthOfPictureSymbolInPixels / 2); // 42.56
        var newMapPointXmax = new MapPoint(pictureSymbolEnvelopeXmax + widthOfEnvelopeToPictureSymbol, pictureSymbolEnvelopeYmax, localMapView != null ? localMapView.SpatialReference : GetSpatialReference());
        damageAccountTextGraphic.Geometry = newMapPointXmax;
      }
      catch (TaskCanceledException)
      {
        // Pass
      }
      catch (Exception e)
      {
        geometryShape = "(geometryShape=DamageAccountName)";
        ex = e;
      }

      if (geometryShape != null)
      {
        ErrorMessage.Instance.Show("Die Geometrie konnte nicht gezeichnet werden " + geometryShape + ".", "DrawingShape", ex);
      }
    }

    /// <summary>
    /// Verschieben des Infofenster-Icon bei Zoomen, da dies and die Ecke für das Symbol gebunden ist
    /// </summary>
    /// <param name="symbolOutlineGraphic"></param>
    /// <param name="infoGraphic"></param>
    internal void MoveInfoGraphicForTacticalSymbol(Graphic symbolOutlineGraphic, Graphic infoGraphic, MapView localMapView)
    {
      // Errors other than cancellation are kept and shown once after the try block, as in
      // MoveDamageAccountNameForTacticalSymbol.
      string geometryShape = null;
      Exception ex = null;
      try
      {
        if (infoGraphic == null)
        {
          return;
        }

        // The icon is placed relative to the centre of the outline's extent.
        var symbolOutlineEnvelope = symbolOutlineGraphic.Geometry.Extent;
        var graphicCenter = symbolOutlineEnvelope.GetCenter();

        var mapPointMin = new MapPoint(symbolOutlineEnvelope.XMin, symbolOutlineEnvelope.YMin, localMapView != null ? localMapView.SpatialReference : GetSpatialReference());
        var mapPointMax = new MapPoint(symbolOutlineEnvelope.XMax, symbolOutlineEnvelope.YMax, localMapView != null ? localMapView.SpatialReference : GetSpatialReference());

          // Both extent corners are converted to screen pixels to get the outline's size in
          // pixels.
          var screenPointMax = localMapView != null ? localMapView.LocationToScreen(mapPointMax) : ConvLocationToScreen(mapPointMax);
          var screenPointMin = localMapView != null ? localMapView.LocationToScreen(mapPointMin) : ConvLocationToScreen(mapPointMin);

          var widthOnPictureSymbolInPixels = Math.Abs(screenPointMin.X - screenPointMax.X);
          var heightOnPictureSymbolInPixels = Math.Abs(screenPointMin.Y - screenPointMax.Y);

          // The pixel values cancel out, so x is a third of the outline's map width and y a third
          // of its map height. Example: an outline 300 by 150 map units puts the icon 100 units
          // lower in X and 50 lower in Y than its centre.
          var x = symbolOutlineGraphic.Geometry.Extent.Width / widthOnPictureSymbolInPixels * (widthOnPictureSymbolInPixels / 3);
          var y = symbolOutlineGraphic.Geometry.Extent.Height / heightOnPictureSymbolInPixels * (heightOnPictureSymbolInPixels / 3);


          Geometry geomMapPointMin;
          if (localMapView != null)
          {
            geomMapPointMin = new MapPoint(graphicCenter.X - x, graphicCenter.Y - y, localMapView.SpatialReference);
          }
          else
          {
            geomMapPointMin = new MapPoint(graphicCenter.X - x, graphicCenter.Y - y, GetSpatialReference());
          }
          infoGraphic.Geometry = geomMapPointMin;
      }
      catch (TaskCanceledException)
      {
          // Pass
      }
      catch (Exception e)
      {
        geometryShape = "(geometryShape=InfoIcon)";
        ex = e;
      }

      if (geometryShape != null)
      {
        ErrorMessage.Instance.Show("Die Geometrie konnte nicht gezeichnet werden " + geometryShape + ".", "DrawingShape", ex);
      }
    }


  /// <summary>
  /// Breite der Geometry eines Markierungsblocks in Pixel ermitteln
  /// </summary>
  /// <param name="geometry">Geomertrie eines markierten Elements</param>
  /// <returns>Breite der Geometry in Pixel</returns>
  internal Size GetScreenWidthAndHeight(Geometry geometry, MapView localMapView)
    {
      // Compares against the visible extent of localMapView, or of this view when it is null.
      var envelope = localMapView != null ? localMapView.Extent : GetExtent();

      var polygon = geometry as Polygon;
      var geometryEnvelope = geometry.Extent;

      // A geometry at least as wide or as tall as the view returns the marker size 0.00001 ×
      // 0.00001, which each caller checks before it updates anything.
      if ((geometryEnvelope.Width >= envelope.Width) || (geometryEnvelope.Height >= envelope.Height))
      {
          return new Size(0.00001, 0.00001);
      }

      // Expects a polygon whose first ring has at least four corners; corners 1 and 3 are the
      // neighbours of corner 0.
      var pointList = polygon.Parts[0].GetPoints().ToList(); // die Eckpunkte des Polygons (letzter Punkt = erster Punkt)
      var screenPoints = new List<Point>();
      foreach (var p in pointList) // einzelne Punkt der Liste
      {
          if (localMapView != null)
          {
            screenPoints.Add(localMapView.LocationToScreen(p));
          }
          else
          {
            screenPoints.Add(ConvLocationToScreen(p));
          }
      }
      // Sides are measured in screen pixels from corner 0 to corner 1 (width) and from corner 0 to
      // corner 3 (height), so the result follows the ring's vertex order and also holds for a
      // rotated rectangle.
      var x1 = screenPoints.ElementAt(1).X - screenPoints.ElementAt(0).X;
      var x2 = screenPoints.ElementAt(3).Y - screenPoints.ElementAt(0).Y;
      var x3 = screenPoints.ElementAt(1).Y - screenPoints.ElementAt(0).Y;
      var x4 = screenPoints.ElementAt(3).X - screenPoints.ElementAt(0).X;
      // Each side is the Euclidean length rounded to whole pixels. Example: corners (100,200),
      // (160,200), (160,240), (100,240) give a width of 60 and a height of 40.
      var r1 = Math.Round(Math.Sqrt(Math.Pow(x1, 2) + Math.Pow(x3, 2)));
      var r2 = Math.Round(Math.Sqrt(Math.Pow(x4, 2) + Math.Pow(x2, 2)));
      return new Size(r1, r2);
    }

    /// <summary>
    /// Never returns null: the collection is created on first use, and the same object is handed
    /// out from then on unless SetGraphicCollectionList replaces it.
    /// </summary>
    public GraphicCollection GetGraphicCollectionList()
    {
      if (_graphicCollectionList == null)
      {
        _graphicCollectionList = new GraphicCollection();
      }

      return _graphicCollectionList;
    }


    /// <summary>
    /// Protected, yet CloneMap calls it on another instance, which C# allows inside the same class.
    /// </summary>
    protected void SetGraphicCollectionList(GraphicCollection graphicCollection)
    {
      _graphicCollectionList = graphicCollection;
    }
    #endregion // Graphics

    /// <summary>
    /// Looks up a fixed layer ID; the as-cast gives null when that layer is of another type.
    /// </summary>
    public ArcGISDynamicMapServiceLayer GetArcGISDynamicMapServiceLayer()
    {
      return PMap.Layers["arcGISDynamicMapServiceLayer"] as ArcGISDynamicMapServiceLayer;
    }

    /// <summary>
    /// transparency is a percentage: 0 leaves layers opaque, 30 sets opacity 0.7 and 100 makes them
    /// invisible. The basemap and the graphics layer keep their opacity.
    /// </summary>
    public void SetLayerTransparency(double transparency)
    {
      foreach (Layer layer in PMap.Layers)
      {
        if (layer.ID == BASEMAP_ID || layer.ID == _GraphicsLayer)
        {
          continue;
        }

        layer.Opacity = 1 - (transparency / 100.0);
      }
    }


    /// <summary>
    /// Waits only when the map has layers and the view has a nonzero size; otherwise it returns at
    /// once. Errors are logged, not thrown, so callers continue even when loading failed.
    /// </summary>
    public async Task WaitForLayersLoadedAsync()
    {
      try
      {
        if ((this._pMap.Layers.Count > 0) && (this._pThematicMapContent.ActualWidth > 0) && (this._pThematicMapContent.ActualHeight > 0))
        {
          await this._pThematicMapContent.LayersLoadedAsync();
        }
      }
      catch (Exception e)
      {
        _logger.Error(e, "ThematicMap.WaitForLayersLoadedAsync");
      }
    }


    #region GraphicsOverlays

    /// <summary>
    /// The overlay getters index the collection by the IDs set in the constructor; after CloneMap
    /// they return whichever overlays carry those IDs.
    /// </summary>
    public GraphicsOverlay GetElementGraphicsOverlay()
    {
      return PGraphicsOverlayCollection[_ElementGraphicsOverlay];
    }


    public GraphicsOverlay GetEditGraphicsOverlay()
    {
      return PGraphicsOverlayCollection[_EditGraphicsOverlay];
    }


    /// <summary>
    /// Removes only the graphics; the overlay itself stays in the collection.
    /// </summary>
    public void ClearEditGraphicsOverlay()
    {
      var goe = GetEditGraphicsOverlay();
      if (goe != null && goe.Graphics != null)
      {
        goe.Graphics.Clear();
      }
    }


    public GraphicsOverlay GetGeocodeResultsOverlay()
    {
      return PGraphicsOverlayCollection[_GeocodeResultsOverlay];
    }


    public GraphicsOverlay GetScaleBarOverlay()
    {
      return PGraphicsOverlayCollection[_ScaleBarOverlay];
    }


    public GraphicsOverlay GetCopyrightTextOverlay()
    {
      return PGraphicsOverlayCollection[_CopyrightTextOverlay];
    }


    public GraphicsOverlay GetCoordinateByClickOverlay()
    {
      return PGraphicsOverlayCollection[_CoordinateByClickOverlay];
    }


    public GraphicsOverlay GetGraphicsOverlay(string id)
    {
      return PGraphicsOverlayCollection[id];
    }


    public GraphicsOverlayCollection GetGraphicsOverlayCollection()
    {
      return PGraphicsOverlayCollection;
    }
    #endregion // GraphicsOverlays

    #region SpatialReference

    public SpatialReference GetSpatialReference()
    {
      return PThematicMapContent.SpatialReference;
    }

    /// <summary>
    /// Returns the view's WKID, falls back to the map's when the view has none, and gives -1 when
    /// neither is set. wkIdMismatch is true only when both are set and differ; for example, view
    /// 1000 and map 2000 return 1000 with the flag set.
    /// </summary>
    public int GetSpatialReferenceWkId(ref bool wkIdMismatch)
    {
      int wkId = -1;
      wkIdMismatch = false;

      if (PThematicMapContent.SpatialReference != null)
      {
        wkId = PThematicMapContent.SpatialReference.Wkid;
      }

      if (PMap.SpatialReference != null)
      {
        if (wkId == -1)
        {
          wkId = PMap.SpatialReference.Wkid;
        }
        else if (wkId != PMap.SpatialReference.Wkid)
        {
          wkIdMismatch = true;
        }
      }

      return wkId;
    }
    #endregion // SpatialReference

    #region Envelope

    public Envelope GetExtent()
    {
      return PThematicMapContent.Extent;
    }


    public Viewpoint GetCurrentViewpoint()
    {
      return PThematicMapContent.GetCurrentViewpoint(ViewpointType.BoundingGeometry);
    }


    /// <summary>
    /// Sets the map's initial viewpoint; the current view is changed through SetMapViewAsync
    /// instead.
    /// </summary>
    public void SetInitialViewpoint(Envelope extent)
    {
      PMap.InitialViewpoint = new Viewpoint(extent);
    }
    #endregion // Envelope

    #region Scale

    public double GetScale()
    {
      return PThematicMapContent.Scale;
    }
    #endregion // Scale

    #region UnitsPerPixel

    /// <summary>
    /// Converts a point in the view's pixel coordinates, such as one from GetScreenPoint, to a map
    /// location.
    /// </summary>
    public MapPoint ConvScreenToLocation(Point point)
    {
      return PThematicMapContent.ScreenToLocation(point);
    }

    /// <summary>
    /// Rechnet einen Punkt vom MapPoint-Koordinatensystem in Pixel-Koordinaten
    /// </summary>
    /// <param name="mappoint">Position eines Punktes (meist aus graphic.Geometry).</param>
    /// <returns>Position in Pixel</returns>
    public Point ConvLocationToScreen(MapPoint mappoint)
    {
      return PThematicMapContent.LocationToScreen(mappoint);
    }

    /// <summary>
    /// Map units covered by one screen pixel at the current scale.
    /// </summary>
    public double GetUnitsPerPixel()
    {
      return PThematicMapContent.UnitsPerPixel;
    }
    #endregion // UnitsPerPixel

    #region Test

    /// <summary>
    /// Hit tests run against this instance's view, so rectangles and points must be given in its
    /// screen coordinates.
    /// </summary>
    public async Task<IEnumerable<Graphic>> GraphicsOverlayHitTestAsync(GraphicsOverlay graphicsOverlay, Rect intersectingRectangle, int maxHits)
    {
      return await graphicsOverlay.HitTestAsync(PThematicMapContent, intersectingRectangle, maxHits);
    }


    public async Task<IEnumerable<Graphic>> GraphicsOverlayHitTestAsyncWithPoint(GraphicsOverlay graphicsOverlay, Point screenPoint, int maxHits)
    {
      return await graphicsOverlay.HitTestAsync(PThematicMapContent, screenPoint, maxHits);
    }

    /// <summary>
    /// Single-result variant returning the one graphic found at the point.
    /// </summary>
    public async Task<Graphic> GraphicsOverlayHitTestAsyncWithPoint(GraphicsOverlay graphicsOverlay, Point screenPoint)
    {
      return await graphicsOverlay.HitTestAsync(PThematicMapContent, screenPoint);
    }


    /// <summary>
    /// Returns the IDs of the features hit, not the features themselves.
    /// </summary>
    public async Task<long[]> FeatureLayerHitTestAsync(FeatureLayer featureLayer, Rect intersectingRectangle, int maxHits)
    {
      return await featureLayer.HitTestAsync(PThematicMapContent, intersectingRectangle, maxHits);
    }
    #endregion // Test

    #region DetailedServiceDebug

    /// <summary>
    /// Each metadata query has its own try block, so a failure of the first still lets the second
    /// run and log.
    /// </summary>
    private async Task DetailedServiceDebug()
    {
      try
      {
        var layerInfo = await SystemInfo.Instance.GetAllLayersServiceInfoAsync(PMap);
          _logger.Debug($"try setting new basemap[http] - layer metadata:{Environment.NewLine}{layerInfo}");
      }
      catch (Exception e)
      {
        ErrorMessage.Instance.Show("Layer-Metadaten können nicht ermittelt werden", "ChangeBasemap", e);
      }

      try
      {
        var serviceInfo = await SystemInfo.Instance.GetMapServiceInfoAsync(PMap);
          _logger.Debug($"try setting new basemap[http] - service metadata:{Environment.NewLine}{serviceInfo}");
      }
      catch (Exception e)
      {
        ErrorMessage.Instance.Show("Service-Metadaten können nicht ermittelt werden", "ChangeBasemap", e);
      }
    }
    #endregion // DetailedServiceDebug

    #region CopyrightText

    private string CopyrightText(Layer lyr)
    {
      if (lyr != null && lyr is IQueryCopyright && PThematicMapContent != null)
      {
        return ((IQueryCopyright)lyr).QueryCopyright(PThematicMapContent.Extent, PThematicMapContent.Scale, ", ");
      }

      return lyr is ICopyright ? ((ICopyright)lyr).CopyrightText : null;
    }


    internal void UpdateCopyrightText()
    {
      var copyrightText = CopyrightText(PMap.Layers[BASEMAP_ID]);
      var graphicsOverlay = PGraphicsOverlayCollection[_CopyrightTextOverlay];

      if (graphicsOverlay != null)
      {
        // The old text is removed first, so an empty result leaves the overlay empty rather than
        // showing the previous text.
        graphicsOverlay.Graphics.Clear();

        if (!string.IsNullOrEmpty(copyrightText))
        {
          // Anchored at the horizontal centre, 12 pixels above the bottom edge of the view, then
          // turned into a map point; because the graphic sits at a map location, it has to be
          // placed again after the view moves.
          var copyrightScreenPoint = new Point(PThematicMapContent.ActualWidth / 2, PThematicMapContent.ActualHeight - 12);
          var copyrightMapPoint = PThematicMapContent.ScreenToLocation(copyrightScreenPoint);

          var textSymbol = new TextSymbol()
            {
              Text = copyrightText,
              Font = new SymbolFont("Segoe", 9),
              XOffset = 0, YOffset = 0, 
              HorizontalTextAlignment = HorizontalTextAlignment.Center,
              BorderLineColor = Colors.White,
              BorderLineSize = 1
            };

          textSymbol.Color = Colors.Black;
          textSymbol.BackgroundColor = Colors.Transparent;

          var copyrightGraphic = new Graphic(copyrightMapPoint, textSymbol);
          graphicsOverlay.Graphics.Add(copyrightGraphic);
        }
      }
    }
    #endregion // CopyrightText

    #region Pan und Zoom

    /// <summary>
    /// Switches both pan and zoom interaction; the mouse-wheel handler below zooms through
    /// ZoomMapViewAsync and does not read these options.
    /// </summary>
    public void EnablePanZoom(bool enable)
    {
      _pThematicMapContent.InteractionOptions.PanOptions.IsEnabled = enable;
      _pThematicMapContent.InteractionOptions.ZoomOptions.IsEnabled = enable;
    }


    /// <summary>
    /// async void because it is an event handler; ZoomMapViewAsync logs its own errors, and wheel
    /// events that arrive while a zoom runs are dropped by its reentrancy check.
    /// </summary>
    private async void PThematicMapContent_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (e.Delta < 0)
      {
        await ZoomMapViewAsync(ZOOM_IN_FACTOR);
      }
      else
      {
        await ZoomMapViewAsync(ZOOM_OUT_FACTOR);
      }
    }
    #endregion // Pan und Zoom

    #region Zoom

    public async Task<bool> SetMapViewAsync(Geometry boundingGeometry)
    {
      if (boundingGeometry == null)
      {
        return false;
      }

      // Geometries with zero geodesic area, such as a single point or a line, are rejected with
      // false.
      if (Math.Abs(GeometryEngine.GeodesicArea(boundingGeometry)) < Double.Epsilon)
      {
        return false;
      }

      // Reentrancy f. Instanz
      if (Interlocked.CompareExchange(ref _isEsriZoomActive, 1, 0) != 0) // _isEsriZoomActive == 1
      {
        return true;
      }

      var viewAnimationCompleted = true;
      try
      {
        // InvokeAsync returns an operation wrapping the inner Task; the first await yields that
        // Task and the second waits for the view change itself, which runs on the UI thread.
        await await Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
        {
          viewAnimationCompleted = await PThematicMapContent.SetViewAsync(boundingGeometry, TimeSpan.Zero);
        }));
      }
      catch (Exception ex)
      {
        _logger.Error("PThematicMap.SetMapViewAsync/Geomerty: " + ex.Message);
        // Failures are logged and reported as true, the same result a finished change gives.
        viewAnimationCompleted = true;
      }
      finally
      {
        // Reentrancy f. Instanz
        _isEsriZoomActive = 0;
      }

      return viewAnimationCompleted;
    }


    public async Task<bool> ZoomMapViewAsync(double factor)
    {
      // Reentrancy f. Instanz
      if (Interlocked.CompareExchange(ref _isEsriZoomActive, 1, 0) != 0) // _isEsriZoomActive == 1
      {
        return true;
      }

      var viewAnimationCompleted = true;
      try
      {
        await await Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
        {
          // factor goes straight to MapView.ZoomAsync; the mouse wheel passes 0.5 or 2.0.
          viewAnimationCompleted = await PThematicMapContent.ZoomAsync(factor, TimeSpan.Zero);
        }));
      }
      catch (Exception ex)
      {
        _logger.Error("PThematicMap.ZoomMapViewAsync: " + ex.Message);
        viewAnimationCompleted = true;
      }
      finally
      {
        // Reentrancy f. Instanz
        _isEsriZoomActive = 0;
      }

      return viewAnimationCompleted;
    }


    /// <summary>
    /// Same guard, dispatch and error handling as SetMapViewAsync, zooming to the given scale.
    /// </summary>
    public async Task<bool> ZoomMapViewToScaleAsync(double scale)
    {
      // Reentrancy f. Instanz
      if (Interlocked.CompareExchange(ref _isEsriZoomActive, 1, 0) != 0) // _isEsriZoomActive == 1
      {
        return true;
      }

      var viewAnimationCompleted = true;
      try
      {
        await await Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
        {
          viewAnimationCompleted = await PThematicMapContent.ZoomToScaleAsync(scale, TimeSpan.Zero);
        }));
      }
      catch (Exception ex)
      {
        _logger.Error("PThematicMap.ZoomMapViewToScaleAsync: " + ex.Message);
        viewAnimationCompleted = true;
      }
      finally
      {
        // Reentrancy f. Instanz
        _isEsriZoomActive = 0;
      }

      return viewAnimationCompleted;
    }


    public async Task<bool> ZoomMapViewToScaleAsync(MapPoint point, double scale)
    {
      // Reentrancy f. Instanz
      if (Interlocked.CompareExchange(ref _isEsriZoomActive, 1, 0) != 0) // _isEsriZoomActive == 1
      {
        return true;
      }

      var viewAnimationCompleted = true;
      try
      {
        // Waits 100 ms before centring on the point and another 100 ms before zooming.
        await Task.Delay(ZOOM_DELAY);
        await await Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
        {
          viewAnimationCompleted = await PThematicMapContent.SetViewAsync(point, TimeSpan.Zero);
        }));
        await Task.Delay(ZOOM_DELAY);
        // The result returned is that of this zoom step, since it overwrites the result of the
        // centring step.
        await await Application.Current.Dispatcher.InvokeAsync(new Func<Task>(async () =>
        {
          viewAnimationCompleted = await PThematicMapContent.ZoomToScaleAsync(scale, TimeSpan.Zero);
        }));
      }
      catch (Exception ex)
      {
        _logger.Error("PThematicMap.ZoomMapViewToScaleAsync/MapPoint/Scale: " + ex.Message);
        viewAnimationCompleted = true;
      }
      finally
      {
        // Reentrancy f. Instanz
        _isEsriZoomActive = 0;
      }

      return viewAnimationCompleted;
    }
    #endregion // Zoom
  }
}
