/*
 * Computes the distance and the forward and reverse courses between two geographic points on the
 * WGS84 ellipsoid. MapDistance projects map points to WGS84 and calls Calculate, which turns X and
 * Y into radian longitude and latitude through LatLonPosition before calling CalculateElliptical.
 * That method iterates on the longitude difference until it settles, then derives both courses and
 * the distance. The results are kept in fields and read through Distance (meters) and through
 * Course and CourseInvert (degrees).
 */
using NLog;
using System;

namespace JalreRia.Helpers
{
	class DistanceCalculation
	{
		/// <summary>
		/// The setters take degrees and store radians, and the getters return the stored radians:
		/// setting Latitude to 90 reads back as about 1.5708.
		/// </summary>
		public class LatLonPosition
		{
			#region Data Members

			double _fLatitude;
			double _fLongitude;

			#endregion // Data Members

			#region Public Interface

			public double Latitude
			{
				get { return _fLatitude; }
				set { _fLatitude = SetLatitude(value); }
			}

			public double Longitude
			{
				get { return _fLongitude; }
				set { _fLongitude = SetLongitude(value); }
			}

			#endregion // Public Interface

			#region Private Functions

			double SetLatitude(double iValue)
			{
				return ((Math.PI / 180.0) * iValue);
			}

			double SetLongitude(double iValue)
			{
				return ((Math.PI / 180.0) * iValue);
			}

			#endregion // Private Functions
		}; // class LatLonPosition

		#region Data Members

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        double _distance;
        double _course;
        double _courseInvert;

        /// <summary>
        /// Convergence threshold in radians for the longitude iteration and for the full-turn
        /// check.
        /// </summary>
        double cnstEPS = 0.00000000005;
        /// <summary>
        /// Multiplied by the 1852 below, this gives about 6,378,137 meters.
        /// </summary>
        double cnstEllipsoid_A = 3443.91846652268; // Semi-major axis (nautical miles)
        /// <summary>
        /// Holds the flattening itself, about 0.0033528, which CalculateElliptical uses directly as
        /// f.
        /// </summary>
        double cnstEllipsoid_InvF = 1 / 298.257223563; //WGS84
        double cnstConversionFactorFromUnits = 1852.0; // Meters per nautical mile
        /// <summary>
        /// The loop counter starts at 1 and must stay below this value, which allows at most 99
        /// passes.
        /// </summary>
        int cnstMAXITER = 100;

		#endregion // Data Members

		#region Public Interface

		public double Distance { get { return _distance; } }
        public double Course { get { return _course; } }
        public double CourseInvert { get { return _courseInvert; } }

		#endregion // Public Interface

		#region Constructors/Destructor Functions

        internal DistanceCalculation() {}

		#endregion // Constructor/Destructor Functions

		#region Public Functions
      
        /// <summary>
        /// Returns meters. Projecting to WGS84 first makes X a longitude and Y a latitude in
        /// degrees, which is what Calculate expects.
        /// </summary>
        internal static double MapDistance(Esri.ArcGISRuntime.Geometry.MapPoint start, Esri.ArcGISRuntime.Geometry.MapPoint end)
        {
            Esri.ArcGISRuntime.Geometry.MapPoint mp0 = Esri.ArcGISRuntime.Geometry.GeometryEngine.Project(start, Esri.ArcGISRuntime.Geometry.SpatialReferences.Wgs84) as Esri.ArcGISRuntime.Geometry.MapPoint;
            Esri.ArcGISRuntime.Geometry.MapPoint mp1 = Esri.ArcGISRuntime.Geometry.GeometryEngine.Project(end, Esri.ArcGISRuntime.Geometry.SpatialReferences.Wgs84) as Esri.ArcGISRuntime.Geometry.MapPoint;

            DistanceCalculation calc = new DistanceCalculation();
            calc.Calculate(mp0, mp1);

            return calc.Distance;
        }

        internal void Calculate(Esri.ArcGISRuntime.Geometry.MapPoint iPosSrc, Esri.ArcGISRuntime.Geometry.MapPoint iPosDst)
        {
            // Resetting first means the early return for opposite latitudes half a turn apart
            // leaves zeros rather than values from an earlier call.
            _distance = 0;   _course = 0; _courseInvert = 0;

            _logger.Debug("CalculateElliptical " + "iPosSrc=" + iPosSrc + ", iPosDst=" + iPosDst);

            LatLonPosition  lSrc = new LatLonPosition();
            LatLonPosition lDst = new LatLonPosition();
            lSrc.Longitude = iPosSrc.X;
            lSrc.Latitude = iPosSrc.Y;
            lDst.Longitude = iPosDst.X;
            lDst.Latitude = iPosDst.Y;

            CalculateElliptical(lSrc, lDst);
        }
        /// <summary>
        /// Floored modulus, in [0, y) for positive y, unlike C#'s % operator: Modulus(-π/2, 2π) =
        /// -π/2 − 2π·floor(−0.25) = 3π/2. ModCrs uses it to wrap courses into [0, 2π).
        /// </summary>
        private double Modulus(double x, double y)
        {
            return x - y * Math.Floor(x / y);
        }

        private double ModCrs(double x)
        {
            return Modulus(x, 2 * Math.PI);
        }

        internal void CalculateElliptical( LatLonPosition iPosSrc, LatLonPosition iPosDst )            
        {

            _logger.Debug("CalculateElliptical " + "iPosSrc.Latitude=" + iPosSrc.Latitude + ",iPosSrc.Longitude=" + iPosSrc.Longitude + ", iPosDst=" + iPosDst.Latitude + ",iPosDst.Longitude=" + iPosDst.Longitude);

            double _r1 = iPosSrc.Latitude;
            double _alfa1 = -iPosSrc.Longitude;
            double _r2 = iPosDst.Latitude;
            double _alfa2 = -iPosDst.Longitude;

            // Latitudes of equal size and opposite sign with longitudes exactly half a turn apart
            // return at once with every output unchanged. Coincident points, or longitudes a full
            // turn apart, return at once with zero distance.
            if (_r1 + _r2 == 0.0 && Math.Abs(_alfa1 - _alfa2) == Math.PI)
                return;
            if ((_r1 == _r2 && _alfa1 == _alfa2) || Math.Abs(Math.Abs(_alfa1 - _alfa2) - 2 * Math.PI) < cnstEPS)
            { _distance = 0.0; _course = 0.0; _courseInvert = Math.PI; return; }
            double a__ = cnstEllipsoid_A;
            double _f = cnstEllipsoid_InvF;
            double _k = 1 - _f;
            // Reduced latitudes use tan U = (1 − f)·tan φ. Below, _ctgc1 and _sc1 are cos U1 and
            // sin U1, and _cc, _scc and _sccc are cos U1·cos U2, cos U1·sin U2 and sin U1·sin U2.
            double _tgg1 = _k * Math.Tan(_r1);
            double _tgg2 = _k * Math.Tan(_r2);
            double _ctgc1 = 1 / Math.Sqrt(1 + _tgg1 * _tgg1);
            double _sc1 = _ctgc1 * _tgg1;
            double _ctgc2 = 1 / Math.Sqrt(1 + _tgg2 * _tgg2);
            double _cc = _ctgc1 * _ctgc2;
            double _scc = _cc * _tgg2;
            double _sccc = _scc * _tgg1;
            var L = _alfa2 - _alfa1;
            // Starting the previous value one radian away guarantees at least one pass of the
            // loop.
            double _l1 = L + 1;
            double _cml = 0;
            double _d = 0;
            double _e = 0;
            double _pa = 0;
            double _sa = 0;
            double _cs = 0;
            double _sx = 0;
            double _sy = 0;
            double _cx = 0;
            double _c2l = 0;
            double _cl;
            int i = 1;
         
            // Each pass recomputes the angular distance (_pa, with sine _sa and cosine _cs), the
            // azimuth sine _cta and its cos² _e, and then a new longitude difference. The loop
            // stops when the change drops below cnstEPS or the pass limit is reached, and keeps
            // the last values either way.
            while (Math.Abs(_l1 - L) > cnstEPS && i < cnstMAXITER)
            {
                ++i;
                _sx = Math.Sin(L); _cx = Math.Cos(L);
                _sy = _ctgc2 * _sx;
                _cml = _scc - _sc1 * _ctgc2 * _cx;
                _sa = Math.Sqrt(_sy * _sy + _cml * _cml);
                _cs = _cc * _cx + _sccc;
                _pa = Math.Atan2(_sa, _cs);
                double _cta = _cc * _sx / _sa;
                _e = 1 - _cta * _cta;
                _d = 2 * _sccc;
                // When _e is 0, a path along the equator, the division is skipped and _d keeps
                // 2·_sccc.
                if (_e > 0.0)
                    _d = _cs - 2.0 * _sccc / _e;
                _c2l = 2.0 * _d * _d - 1.0;
                _cl = ((-3.0 * _e + 4.0) * _f + 4.0) * _e * _f / 16.0;
                _l1 = L;
                L = ((_c2l * _cs * _cl + _d) * _sa * _cl + _pa) * _cta;
                L = (1.0 - _cl) * L * _f + _alfa2 - _alfa1;
            }
            _course = ModCrs(Math.Atan2(_sy, _cml));
            _courseInvert = ModCrs(Math.Atan2(_ctgc1 * _sx, _scc * _cx - _sc1 * _ctgc2) + Math.PI);
             
            // L is reused here for a new quantity: first x = sqrt(e'²·cos²α + 1) with e'² =
            // 1/(1−f)² − 1, then (x − 1)/(x + 1), the series parameter for the distance terms.
            L = Math.Sqrt((1.0 / (_k * _k) - 1.0) * _e + 1.0); L = L + 1.0; L = (L - 2.0) / L;
            _cl = 1.0 - L; _cl = (L * L / 4.0 + 1.0) / _cl;
            _cml = (0.375 * L * L - 1.0) * L; L = _c2l * _cs;
            // The angular distance times the series factors, times a·(1 − f), gives nautical
            // miles; the conversion below turns that into meters.
            _distance = ((((_sa * _sa * 4 - 3) * (1.0 - _c2l - _c2l) * _d * _cml / 6.0 - L) * _cml / 4.0 + _d) * _sa * _cml + _pa) * _cl * a__ * _k;
            _course = _course * (180.0 / Math.PI);
            _courseInvert = _courseInvert * (180.0 / Math.PI);
            _distance = _distance * cnstConversionFactorFromUnits; 
            _logger.Debug("CalculateElliptical " + "_distance=" + _distance + ", _course=" + _course + ", _courseInvert=" + _courseInvert);
        }            
		#endregion // Public Functions
	}; // class DistanceCalculation
}
