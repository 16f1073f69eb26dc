/*
 * Works out the on-screen geometry of a graphic's outline box and rotates vertices around a
 * centre. It does both by converting map points to screen pixels through the thematic map view
 * model and back again. Width, height and rotation are therefore measured in the current view's
 * pixels, so they depend on zoom and pan at the moment of the call. The small wrappers at the end
 * pass straight through to that same view model, which supplies the spatial reference used for
 * every new point and polygon here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using JalreRia.ViewModels;
using JalreRia.Helpers;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.LocalServices;
using NLog;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region Viewmodels
        #endregion

        #region Logger
        /// <summary>
        /// One static logger is shared by all instances of this class.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Enum
         /// <summary>
        /// Maintains identification of the type of map manipulation.
        /// </summary>
        public enum GeometryWorkingMode
        {
            /// <summary>
            /// Draw through Navigate are numbered implicitly from 1 to 5, and None shares 0 with
            /// Select, so the two compare equal.
            /// </summary>
            Select = 0,
            Draw,
            Edit,
            Move,
            CoordinateAtClick,
            Navigate,
            // No drawing, editing or moving tool: graphics are only selected.
            None = Select
        };
        #endregion

        #region Private Method

        /// <summary>
        /// 그래픽 객체의 위치, 회전 각도를 구함
        /// </summary>
        /// <param name="outlineGraphic"></param>
        internal Tuple<MapPoint, MapPoint, MapPoint, MapPoint, double, double> GetOutlineBoxVertexTuple(OutlineGraphic outlineGraphic)
        {
            // Returns null for anything but a polygon, so callers must check for null before
            // reading the tuple.
            if (outlineGraphic == null || outlineGraphic.Geometry == null || outlineGraphic.Geometry.GeometryType != GeometryType.Polygon)
                return null;

            // Geometry는 지도 위치로, 스크린 콘버젼 필요
            Polygon paPoly = (Polygon)outlineGraphic.Geometry;
            MapPoint centerMp = paPoly.Extent.GetCenter();
            // Only the first part is read, and it must have at least four vertices or ElementAt
            // throws; edges 0–1 and 0–3 are taken as the box's adjacent sides.
            List<MapPoint> pointList = paPoly.Parts[0].GetPoints().ToList();
            // Midpoint of edge 0–1 in map units: vertices (0,0) and (10,0) give (5,0).
            double X = pointList.ElementAt(0).X + (pointList.ElementAt(1).X - pointList.ElementAt(0).X) / 2;
            double Y = pointList.ElementAt(0).Y + (pointList.ElementAt(1).Y - pointList.ElementAt(0).Y) / 2;
            // The new points take the view's spatial reference, not the polygon's own.
            MapPoint rotateMp = new MapPoint(X, Y, _pThematicMapViewModel.GetSpatialReference());
            MapPoint diagonalMp = new MapPoint(pointList.ElementAt(3).X, pointList.ElementAt(3).Y, _pThematicMapViewModel.GetSpatialReference());
            MapPoint newPosition = pointList.ElementAt(0);

            List<Point> pointRotateList = new List<Point>();
            foreach (var locPoint in pointList)
            {
                // Lengths are measured in screen pixels, so the same box gives a different width
                // and height after zooming.
                pointRotateList.Add(_pThematicMapViewModel.ConvLocationToScreen(locPoint));
            }
            // Pixel
            double diffX = pointRotateList.ElementAt(1).X - pointRotateList.ElementAt(0).X;
            double diffY = pointRotateList.ElementAt(1).Y - pointRotateList.ElementAt(0).Y;
            // Pixel length of edge 0–1, rounded to a whole number: a difference of (3,4) gives 5.
            double width = Math.Round(Math.Sqrt(Math.Pow(diffX, 2) + Math.Pow(diffY, 2)));

            double diffX2 = pointRotateList.ElementAt(3).X - pointRotateList.ElementAt(0).X;
            double diffY2 = pointRotateList.ElementAt(3).Y - pointRotateList.ElementAt(0).Y;
            double height = Math.Round(Math.Sqrt(Math.Pow(diffX2, 2) + Math.Pow(diffY2, 2)));
            // The tuple holds the center, the handle, vertex 0, vertex 3, then the width and height.
            return Tuple.Create(centerMp, rotateMp, newPosition, diagonalMp, width, height);
        }

        /// <summary>
        /// 그래픽 객체의 회전 기능 
        /// </summary>
        /// <param name="mpList"></param>
        /// <param name="angle"></param>
        /// <param name="centerMP"></param>
        internal List<MapPoint> RotateVerteices(List<MapPoint> mpList, double angle, MapPoint centerMP)
        {
            // A zero angle returns the caller's own list instance, not a new list.
            if (angle == 0)
                return mpList;

            List<MapPoint> mprotateList = new List<MapPoint>();
            List<Point> pointList = new List<Point>();
            foreach (MapPoint mp in mpList)
            {
                pointList.Add(_pThematicMapViewModel.ConvLocationToScreen(mp));
            }
            // The pivot is converted with the same view as the vertices, so all of them share one
            // pixel frame.
            Point centerPoint = _pThematicMapViewModel.ConvLocationToScreen(centerMP);
            // Adds 360 until the angle exceeds 360, which leaves the rotation unchanged: 30
            // becomes 390, and -90 becomes 630.
            while (angle <= 360)
            {
                angle += 360;
            }
            Matrix m = new Matrix();
            // RotateAt takes degrees about the pivot; because screen y points down, a positive
            // angle turns clockwise on screen.
            m.RotateAt(angle, centerPoint.X, centerPoint.Y);
            List<Point> resultPoinList = new List<Point>();
            foreach (Point p in pointList)
            {
                resultPoinList.Add(m.Transform(p));
            }
            foreach (Point p in resultPoinList)
            {
                // Each rotated pixel is mapped back through the current view, so the result is in
                // map coordinates again.
                mprotateList.Add(_pThematicMapViewModel.ConvScreenToLocation(p));
            }
            return mprotateList;
        }

        /// <summary>
        /// 그래픽 객체의 회전 폴리곤 취득
        /// </summary>
        /// <param name="mpList"></param>
        /// <param name="angle"></param>
        /// <param name="centerMP"></param>
        internal Polygon RotateVerteicesToPolygon(List<MapPoint> mpList, double angle, MapPoint centerMP)
        {
            // Rotates the vertices and closes them into a polygon in the view's spatial reference.
            return new Polygon(RotateVerteices(mpList, angle, centerMP), _pThematicMapViewModel.GetSpatialReference());
        }

        /// <summary>
        /// 지도 위치 정보를 스크린 위치 정보로 변환
        /// </summary>
        /// <param name="mp"></param>
        internal System.Windows.Point ConvLocationToScreen(MapPoint mp)
        {
            return _pThematicMapViewModel.ConvLocationToScreen(mp);
        }

        /// <summary>
        /// 스크린 위치정보를 지도 위치 정보로 변환
        /// </summary>
        /// <param name="p"></param>
        internal MapPoint ConvScreenToLocation(System.Windows.Point p)
        {
            return _pThematicMapViewModel.ConvScreenToLocation(p);
        }

        /// <summary>
        /// Builds the polygon in the view's spatial reference so it matches the other geometry
        /// created here.
        /// </summary>
        internal Polygon CreatePolygon(Esri.ArcGISRuntime.Geometry.PointCollection pointCollection)
        {
            return new Polygon(pointCollection, _pThematicMapViewModel.GetSpatialReference());
        }

        internal GraphicsOverlay GetElementGraphicsOverlay()
        {
            return _pThematicMapViewModel.GetElementGraphicsOverlay();
        }

        internal double GetUnitsPerPixel()
        {
            return _pThematicMapViewModel.GetUnitsPerPixel();
        }
        internal SpatialReference GetSpatialReference()
        {
            return _pThematicMapViewModel.GetSpatialReference();
        }

        #endregion
    }
}
