/*
 * Describes a circle on an ArcGIS map: a center MapPoint, a radius, two Graphic references for the
 * drawn circle and its center marker, and a per-instance GUID string that tells circles apart. The
 * three constants are navigation parameter keys for asking for a radius and confirming or
 * cancelling it.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using Wpf = System.Windows.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Layers;

namespace JalreRia.Data
{
    public class CircleInfo
    {
        public const string GET_CIRCLE_RADIUS_NAVIGATION_PARAMETER = "GetCircleRadius";
        public const string SET_OK_CIRCLE_RADIUS_NAVIGATION_PARAMETER = "SetOKCircleRadius";
        public const string SET_CANCEL_CIRCLE_RADIUS_NAVIGATION_PARAMETER = "SetCancelCircleRadius";

        //Property GuidStr
        public string GuidStr { get; set; }

        //Property CircleGraphic
        public Graphic CircleGraphic { get; set; }

        //Property CenterGraphic
        public Graphic CenterGraphic { get; set; }

        //Property _radius
        private double _radius = -1;
        public double Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
            }
        }

        private MapPoint _center;
        //Property _center
        public MapPoint Center
        {
            get
            {
                return _center;
            }
            set
            {
                _center = value;
            }
        }

        public CircleInfo(double cRadius, MapPoint pCenter)
        {
            // This replaces the -1 default. A non-positive radius passed here leaves IsRadiusValid
            // false until a usable value is set.
            _radius = cRadius;
            _center = pCenter;
            // Each construction makes a new GUID, so two circles built with the same radius and
            // center still differ.
            GuidStr = System.Guid.NewGuid().ToString();
        }

        public bool IsRadiusValid()
        {
            // The radius must be positive and finite. For example, 0, -1, NaN and infinity return
            // false, while 250.0 returns true.
            if (Radius > 0.0 && !Double.IsNaN(Radius) && !Double.IsInfinity(Radius))
            {
                 return true;
            }
            return false;
        }
               
    }
}
