/*
 * Creates, sizes and draws propagation clubs on the map, where each club is a list of elements
 * that each own an equal block of the club's points. DoCalculate measures each element's distance
 * and inner radius in map units, and the edit dialog lets the user change them. The rebuild
 * methods then turn the edited values into pixels before asking the club to regenerate its points.
 * DrawPropagationClub hands each enabled element its ten screen points, and the element calls back
 * into one of the three BuildGeometryAs methods, which union geodesic arc polygons with connecting
 * polygons. The resulting tagged graphics are collected in a caller-supplied list.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TCAMShared.Data;
using JalreRia.ViewModels;

namespace JalreRia.Models
{
    public class PropagationClubViewModel
    {
        #region Variables

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /** Value lower than this should be treated as zero. */
        private double REAL_EPSILON = Double.Epsilon;

        private PThematicMapViewModel _pThematicMapViewModel;
        private GraphicModel _graphicModel;

        #endregion
        #region Constructor

        internal PropagationClubViewModel(PThematicMapViewModel pThematicMapViewModel,
                                             GraphicModel graphicModel)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _graphicModel = graphicModel;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds a new club from a mouse drag and draws it only if the user confirms the edit
        /// dialog; on cancel nothing is added. A confirmed club gets a fresh guid (null is passed)
        /// and no group key. Its graphics go both into the element graphics overlay and into the
        /// map view model's graphic collection list.
        /// </summary>
        internal void CreatePropagationClub(Point mouseDownPos, Point mousePos)
        {
            var propagationClub = new PropagationClub(_pThematicMapViewModel, _graphicModel, this);
            propagationClub.BuildNewElement(mouseDownPos, mousePos);

            if (DoPropagationClubEdit(propagationClub))
            {
                GraphicsOverlay graphicsOverlay = _graphicModel.GetElementGraphicsOverlay();
                List<Esri.ArcGISRuntime.Layers.Graphic> graphics = new List<Esri.ArcGISRuntime.Layers.Graphic>();

                DrawPropagationClub(propagationClub, null, true, GeometryTypeEnum.PropagationClub.ToString(), null, graphics, graphicsOverlay.ID);
                Helpers.GraphicsUtil.AddGraphicsToGraphicsOverlay(graphicsOverlay, graphics);
                _pThematicMapViewModel.GetGraphicCollectionList().AddRange(graphics);
            }
        }
        internal void PropClubDialogOKFunc(object sender, EventArgs e)
        {
        }
        internal void PropClubDialogCancelFunc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The map point list is split into equal blocks by integer division. With 30 map points
        /// and 3 parts, element 1 starts at index 10, takes Distance from points 10 to 12 and
        /// InnerRadius from points 10 to 17. Each block needs at least eight points because offset
        /// 7 is read. Null elements are skipped but still occupy their block.
        /// </summary>
        private void DoCalculate(PropagationClub propagationClub)
        {
            PropagationClubElement propagationClubElement;
            int indx;
            var propagationClubElements = propagationClub.Parts;
            var mapPoints = propagationClub.MapPoints;

            for (int i = 0; i <= propagationClubElements.Count - 1; i++)
            {
                propagationClubElement = propagationClubElements.ElementAt(i);

                if (propagationClubElement != null)
                {
                    indx = i * (mapPoints.Count / propagationClubElements.Count);

                    propagationClubElement.Distance = _graphicModel.DoCalculateDistance(mapPoints.ElementAt(indx), mapPoints.ElementAt(indx + 2));
                    propagationClubElement.InnerRadius = _graphicModel.DoCalculateDistance(mapPoints.ElementAt(indx), mapPoints.ElementAt(indx + 7));
                }
            }
        }
        /// <summary>
        /// Measures first so the dialog shows current map distances. Only when ShowEditDialog
        /// returns true are the edited values rebuilt into geometry and true returned.
        /// </summary>
        private bool DoPropagationClubEdit(PropagationClub propagationClub)
        {
            DoCalculate(propagationClub);

            // On Click of Edit
            if (_graphicModel.ShowEditDialog(propagationClub))
            {
                // built the points again according to the values set
                RebuildPropagationClub(propagationClub);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Converts the edited map distances into pixels and regenerates the club's points around
        /// the screen position of its first map point, then measures again so Distance and
        /// InnerRadius are back in map units. Element 0 keeps its own CompleteCircle flag, and
        /// every later element takes the club's flag.
        /// </summary>
        internal void RebuildPropagationClub(PropagationClub propagationClub)
        {
            var elements = propagationClub.Parts;
            var mapPoints = propagationClub.MapPoints;

            Point p1 = _graphicModel.ConvLocationToScreen(mapPoints.ElementAt(0));
            // A point 100 pixels to the right is mapped back to the map, and the distance to it
            // divided by 100 gives map units per pixel. If 100 pixels span 250 m, one pixel is 2.5
            // m, so a Distance of 500 m becomes 200 pixels.
            Point p2 = new Point(p1.X + 100, p1.Y);

            _graphicModel.GetUnitsPerPixel();
            MapPoint newP = _graphicModel.ConvScreenToLocation(p2);

            // 1 pixel = percentOfPixel meter
            double percentOfPixel = _graphicModel.DoCalculateDistance(mapPoints.ElementAt(0), newP) / 100;

            for (int i = 0; i <= elements.Count - 1; i++)
            {
                PropagationClubElement element = elements.ElementAt(i);

                if (element != null)
                {
                    element.Distance /= percentOfPixel;
                    element.InnerRadius /= percentOfPixel;

                    if (i > 0)
                    {
                        element.CompleteCircle = propagationClub.CompleteCircle;
                    }
                }
            }

            propagationClub.BuildElementParts(p1);
            DoCalculate(propagationClub);
        }
        /// <summary>
        /// Performs the same pixel conversion and rebuild as RebuildPropagationClub, but anchored
        /// at the given start point and followed by drawing into the supplied list. graphicsOverlay
        /// only supplies the ID stored on each graphic. A start point with X or Y exactly zero
        /// counts as unset, and nothing happens.
        /// </summary>
        internal void AddPropagationClub(MapPoint startPoint, PropagationClub propagationClub, string geometryType, string groupKey, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            if (startPoint.X == 0 || startPoint.Y == 0)
            {
                return;                         // kein Start-/Ablegepunkt angelegt
            }

            var elements = propagationClub.Parts;
            Point p1 = _graphicModel.ConvLocationToScreen(startPoint);
            Point p2 = new Point(p1.X + 100, p1.Y);

            _graphicModel.GetUnitsPerPixel();
            MapPoint newP = _graphicModel.ConvScreenToLocation(p2);

            // 1 pixel = percentOfPixel meter
            double percentOfPixel = _graphicModel.DoCalculateDistance(startPoint, newP) / 100;

            for (int i = 0; i <= elements.Count - 1; i++)
            {
                PropagationClubElement element = elements.ElementAt(i);

                if (element != null)
                {
                    element.Distance /= percentOfPixel;
                    element.InnerRadius /= percentOfPixel;

                    if (i > 0)
                    {
                        element.CompleteCircle = propagationClub.CompleteCircle;
                    }
                }
            }

            propagationClub.BuildElementParts(p1);
            DoCalculate(propagationClub);
            DrawPropagationClub(propagationClub, null, true, geometryType, groupKey, graphics, graphicsOverlay.ID);
        }

        /// <summary>
        /// Builds one tagged graphic per enabled element and returns the graphic whose arcNumber is
        /// 3, or null if there is none. A null guid is replaced by a fresh one so all graphics of
        /// one club share it. The graphic is stored on the element even when isDraw is false; only
        /// isDraw adds it to graphics and, with a non-blank groupKey, to the group box list.
        /// </summary>
        public Graphic DrawPropagationClub(PropagationClub propagationClub, string guid, bool isDraw, string geometryType, string groupKey, List<Graphic> graphics, string graphicsOverlayId)
        {
            Graphic startPointElement = null;
            Graphic graphic = null;

            if (guid == null)
            {
                guid = Guid.NewGuid().ToString();
            }

            var elements = propagationClub.Parts;
            var points = propagationClub.Points;
            double angleDirection = propagationClub.AngleDirection;

            Point[] pointsArr = points.ToArray();
            List<PropagationClubElement> elementsSub = new List<PropagationClubElement>();

            //ordering according to the file
            for (int i = 1; i <= elements.Count - 1; i++)
            {
                elementsSub.Add(elements.ElementAt(i));
            }
            elementsSub.Add(elements.ElementAt(0));

            // Element 0 is moved to the end and the list is walked backwards, so element 0 is
            // built first with arcNumber 0. With three parts, elementsSub is [e1, e2, e0]: i=2
            // gives e0 with 0, i=1 gives e2 with 2, and i=0 gives e1 with 1. Every later element
            // therefore keeps its Parts index as arcNumber.
            for (int i = elementsSub.Count - 1; i >= 0; i--)
            {
                PropagationClubElement element = elementsSub.ElementAt(i);
                // Each element owns ten consecutive screen points at ten times its Parts position,
                // so Points must hold ten per element or Array.Copy throws.
                var index = elements.IndexOf(element) * 10;

                if (element.Enabled)
                {
                    var subPointsArr = new Point[10]; //each element contains 10 points;
                    Array.Copy(pointsArr, index, subPointsArr, 0, 10);

                    int arcNumber = i + 1;
                    if (i == (elementsSub.Count - 1))     //the first one
                        arcNumber = 0;

                    startPointElement = element.BuildGeometry(subPointsArr, element.CompleteCircle, element.AngleAperture,
                                                                angleDirection, element.ElementColor, arcNumber, angleDirection - 90);

                    if (startPointElement != null)
                    {
                        double area;
                        area = GeometryEngine.GeodesicArea(startPointElement.Geometry);

                        // A positive geodesic area is shown with two decimals and m²; zero or a
                        // negative value is stored as the plain number text.
                        string areaStr = area.ToString();
                        if (area > 0)
                        {
                            areaStr = area.ToString("N2") + " m²";
                        }
                        startPointElement.Attributes.Add("Area", areaStr);
                        startPointElement.Attributes.Add("Length", "-1");
                        startPointElement.Attributes.Add("GraphicsOverlayId", graphicsOverlayId);
                        startPointElement.Attributes.Add("GeometryType", geometryType);
                        startPointElement.Attributes.Add("PropagationClub", propagationClub);
                        startPointElement.Attributes.Add("PropagationClubGuid", guid);
                        startPointElement.Attributes.Add("ArcNumber", arcNumber);
                        element.ElementGraphic = startPointElement;

                        if (isDraw)
                        {
                            graphics.Add(startPointElement);

                            if (!string.IsNullOrWhiteSpace(groupKey))
                            {
                                _graphicModel.TryAddGraphicToGroupBoxList(groupKey, startPointElement);
                            }
                        }

                        if (arcNumber == 3)
                            graphic = startPointElement;
                    }
                }
            }

            return graphic;
        }
        /// <summary>
        /// Used when screen points 0 and 3 coincide. It builds an arc of 180 plus the aperture
        /// around point 1, with radius from point 1 to point 4, and joins it to the quadrilateral
        /// through points 0, 4, 1 and 5. The start works out to direction plus half the aperture:
        /// direction 90 and aperture 60 give sweep 240 and start 90 − 120 − 90 + 240 = 120. Only
        /// starts of 360 or more are wrapped; a negative start is passed on unchanged.
        /// </summary>
        internal Graphic BuildGeometryAsCirclePart(MapPoint[] mapPoints,
                                                       double iAngleAperture, double iAngleDirection, int arcNumber, double axisDirction)
        {
            if (mapPoints == null || mapPoints.Length == 0)
            {
                return null;
            }

            var innerRadius = _graphicModel.DoCalculateDistance(mapPoints[1], mapPoints[4]);
            MapPoint outerMapPoint = new MapPoint(mapPoints[1].X, mapPoints[1].Y, _graphicModel.GetSpatialReference());

            double outerRadius = innerRadius;
            double outerStartAngle = iAngleDirection - (180 + iAngleAperture) / 2 - 90;
            double outerSweepAngle = 180 + iAngleAperture;

            outerStartAngle += outerSweepAngle;
            if (outerStartAngle >= 360)
            {
                outerStartAngle -= 360;
            }

            var arcOuterPolygon = _graphicModel.GetArcPolygon(outerMapPoint, outerRadius, outerSweepAngle, outerStartAngle, arcNumber, axisDirction);

            var secondPolygon = new Polygon(new Esri.ArcGISRuntime.Geometry.PointCollection { { mapPoints[0].X, mapPoints[0].Y },
                                                                  { mapPoints[4].X, mapPoints[4].Y },
                                                                  { outerMapPoint.X, outerMapPoint.Y },
                                                                  { mapPoints[5].X, mapPoints[5].Y },
                                                                  { mapPoints[0].X, mapPoints[0].Y }});

            var geometry = GeometryEngine.Union(arcOuterPolygon, secondPolygon) as Polygon;

            var symbol = _graphicModel.GraphicSymbolVM.GetPropagationClubSymbol(arcNumber);

            var graphic = new Graphic(geometry, symbol);

            return graphic;
        }
        /// <summary>
        /// Produces a 360-degree arc polygon around point 0, with radius from point 0 to point 2
        /// and start and axis direction fixed at 0. Direction and aperture play no part.
        /// </summary>
        internal Graphic BuildGeometryAsCompleteCircle(MapPoint[] mapPoints, int arcNumber)
        {
            if (mapPoints == null || mapPoints.Length == 0)
            {
                return null;
            }

            var innerRadius = _graphicModel.DoCalculateDistance(mapPoints[0], mapPoints[2]);
            MapPoint outerMapPoint = new MapPoint(mapPoints[0].X, mapPoints[0].Y, _graphicModel.GetSpatialReference());

            double outerRadius = innerRadius;
            double outerStartAngle = 0;
            double outerSweepAngle = 360;

            var arcOuterPolygon = _graphicModel.GetArcPolygon(outerMapPoint, outerRadius, outerSweepAngle, outerStartAngle, arcNumber, 0);

            var symbol = _graphicModel.GraphicSymbolVM.GetPropagationClubSymbol(arcNumber);

            var graphic = new Graphic(arcOuterPolygon, symbol);

            return graphic;
        }
        /// <summary>
        /// Builds a wide arc of 180 plus the aperture around point 1 (radius to point 4) and a
        /// narrow arc of 180 minus the aperture around point 0 (radius to point 3). These are
        /// bridged by the hexagon through points 4, 1, 5, 8, 0 and 9, so ten map points are needed.
        /// With direction 90 and aperture 60, the wide arc starts at 120 and sweeps 240, and the
        /// narrow one starts at 90 − 60 + 90 + 120 = 240 and sweeps 120.
        /// </summary>
        internal Graphic BuildGeometryAsArcs(MapPoint[] mapPoints,
                                                 double iAngleAperture, double iAngleDirection, int arcNumber, double axisDirction)
        {
            if (mapPoints == null || mapPoints.Length == 0)
            {
                return null;
            }

            var innerRadius1 = _graphicModel.DoCalculateDistance(mapPoints[1], mapPoints[4]);
            MapPoint outerMapPoint1 = new MapPoint(mapPoints[1].X, mapPoints[1].Y, _graphicModel.GetSpatialReference());

            double outerRadius1 = innerRadius1;
            double outerStartAngle1 = iAngleDirection - (180 + iAngleAperture) / 2 - 90;
            double outerSweepAngle1 = 180 + iAngleAperture;

            outerStartAngle1 += outerSweepAngle1;
            if (outerStartAngle1 >= 360)
            {
                outerStartAngle1 -= 360;
            }

            var arcOuterPolygon1 = _graphicModel.GetArcPolygon(outerMapPoint1, outerRadius1, outerSweepAngle1, outerStartAngle1, arcNumber, axisDirction);

            var innerRadius2 = _graphicModel.DoCalculateDistance(mapPoints[0], mapPoints[3]);
            MapPoint outerMapPoint2 = new MapPoint(mapPoints[0].X, mapPoints[0].Y, _graphicModel.GetSpatialReference());

            double outerRadius2 = innerRadius2;
            double outerStartAngle2 = iAngleDirection - (180 - iAngleAperture) / 2 + 90;
            double outerSweepAngle2 = 180 - iAngleAperture;

            outerStartAngle2 += outerSweepAngle2;
            if (outerStartAngle2 >= 360)
            {
                outerStartAngle2 -= 360;
            }

            var arcOuterPolygon2 = _graphicModel.GetArcPolygon(outerMapPoint2, outerRadius2, outerSweepAngle2, outerStartAngle2, arcNumber, axisDirction);

            var secondPolygon = new Polygon(new PointCollection { { mapPoints[4].X, mapPoints[4].Y },
                                                                   { outerMapPoint1.X, outerMapPoint1.Y },
                                                                   { mapPoints[5].X, mapPoints[5].Y },
                                                                   { mapPoints[8].X, mapPoints[8].Y },
                                                                   { outerMapPoint2.X, outerMapPoint2.Y },
                                                                   { mapPoints[9].X, mapPoints[9].Y }});

            Polygon poly1 = GeometryEngine.Union(arcOuterPolygon1, secondPolygon) as Polygon;
            Polygon geometry = GeometryEngine.Union(poly1, arcOuterPolygon2) as Polygon;

            var symbol = _graphicModel.GraphicSymbolVM.GetPropagationClubSymbol(arcNumber);

            var graphic = new Graphic(geometry, symbol);

            return graphic;
        }

        /// <summary>
        /// Subtracts 90, then adds 360 until the value is above 360. So 100 gives 10 and then 370,
        /// and 450 gives 360 and then 720.
        /// </summary>
        private double ToRotateAngle(double iAngle)
        {
            double result = iAngle - 90;

            for (; result <= 360; result += 360) { }

            return result;
        }
        /// <summary>
        /// Generates a geodesic sector with equal semi-axes in metres and keeps the leading points
        /// of its first ring that lie at least semiAxis from the center. It stops at the first
        /// closer point, and the ring's last point is never checked.
        /// </summary>
        private List<MapPoint> DrawSectorArc(GraphicsOverlay graphicsOverlay,
                                        MapPoint center, double semiAxis, double sweepAngle, double startAngle, int arcNumber, double axisDirction)
        {
            var parameters = new GeodesicSectorParameters(center, semiAxis, semiAxis, LinearUnits.Meters)
            {
                AxisDirection = axisDirction,
                MaxPointCount = 10000,
                MaxSegmentLength = 1000,
                SectorAngle = sweepAngle,
                StartDirection = startAngle
            };

            var points = (GeometryEngine.GeodesicSector(parameters) as Esri.ArcGISRuntime.Geometry.Polygon).Parts[0].GetPoints().ToList();
            List<MapPoint> mapPoints = new List<MapPoint>();
            List<int> removeIndx = new List<int>();

            for (int i = 0; i < points.Count - 1; i++)
            {
                var mapPoint = points.ElementAt(i);

                double distance = GeometryEngine.Distance(center, mapPoint);

                if (distance >= semiAxis)
                {
                    mapPoints.Add(mapPoint);
                }
                else
                {
                    removeIndx.Add(i);
                    break;
                }
            }

            return mapPoints;
        }

        internal double RadiansToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }
        internal double DegreeToRadians(double angle)
        {
            return (Math.PI * angle / 180.0);
        }
        /// <summary>
        /// A return of -1 stands for no selected wind rather than for a direction.
        /// </summary>
        internal double GetSelectedWindDirection()
        {
            if (_graphicModel.SelectedWind != null)
            {
                return _graphicModel.SelectedWind.DirectionValue;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Returns the screen direction from a to b in degrees, clockwise from the positive X axis
        /// with Y growing downwards: right 0, down 90, left 180, up 270, and 0 when the distance is
        /// zero. The horizontal gap divided by the distance gives the sine of the angle to the
        /// vertical, and a ratio of one becomes 90. For a = (0,0) and b = (10,−10) with
        /// straight-line distance, the ratio is 0.707 and the arcsine is 45; since b lies right and
        /// above, the result is 270 + 45 = 315.
        /// </summary>
        internal double AngleBetween(Point a, Point b)
        {
            double distance = _graphicModel.Distance(a, b);

            if (distance == 0)
            {
                return distance;
            }

            distance = (Math.Max(a.X, b.X) - Math.Min(a.X, b.X)) / distance;
            if (distance > 1 - REAL_EPSILON)
            {
                distance = RadiansToDegree(Math.PI / 2);
            }
            else if (distance > 0)
            {
                distance = RadiansToDegree(Math.Asin(distance));
            }

            if (b.X > a.X)
            {
                if (b.Y < a.Y)
                {
                    distance = 270.0 + distance;
                }
                else
                {
                    distance = 90.0 - distance;
                }
            }
            else
            {
                if (b.Y < a.Y)
                {
                    distance = 180.0 + (90 - distance);
                }
                else
                {
                    distance = 90 + distance;
                }
            }

            return distance;
        }
        #endregion
    }
}
