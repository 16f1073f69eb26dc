/*
 * Holds the settings of one propagation-club section (aperture, distance, inner radius,
 * full-circle flag, enabled flag, colour and its drawn graphic) and turns that section's screen
 * points into a map graphic. BuildGeometry converts each screen point to a map location through
 * the thematic map view model. It then hands the map points to PropagationClubViewModel, which
 * picks one of three shapes and returns the graphic. The element keeps only references to the
 * three collaborators passed to its constructor.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using NLog;
using System;
using System.Windows;
using System.Windows.Media;
using JalreRia.Helpers;
using JalreRia.ViewModels;

namespace JalreRia.Models
{
    public class PropagationClubElement
    {
        #region Variables

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private PThematicMapViewModel _pThematicMapViewModel;
        private GraphicModel _graphicModel;
        private PropagationClubViewModel _propagationClubVM;

        #endregion
        #region Properties

        public double AngleAperture { get; set; }

        public double Distance { get; set; }

        public double InnerRadius { get; set; }

        public bool CompleteCircle { get; set; }

        public bool Enabled { get; set; }

        public System.Windows.Media.Color ElementColor { get; set; }

        public Esri.ArcGISRuntime.Layers.Graphic ElementGraphic { get; set; }
        #endregion
        #region Constructor

        internal PropagationClubElement(PThematicMapViewModel pThematicMapViewModel,
                                         GraphicModel graphicModel, PropagationClubViewModel propagationClubVM)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _graphicModel = graphicModel;
            _propagationClubVM = propagationClubVM;
        }
        /// <summary>
        /// Needs at least four screen points, because the shape choice reads iPoints[0] and
        /// iPoints[3]; DrawPropagationClub passes ten. A complete circle takes precedence.
        /// Otherwise a non-zero screen distance between points 0 and 3 selects the two-arc shape,
        /// and a zero distance selects the single circle part. Any exception is reported through
        /// ErrorMessage and null is returned. ElementColor is updated only when no exception
        /// occurred.
        /// </summary>
        internal Esri.ArcGISRuntime.Layers.Graphic BuildGeometry(System.Windows.Point[] iPoints, bool iCompleteCircle, double iAngleAperture, double iAngleDirection, System.Windows.Media.Color iColor, int arcNumber, double axisDirction)
        {
            Esri.ArcGISRuntime.Layers.Graphic graphic = null;
            try
            {
                if (iPoints == null || iPoints.Length == 0)
                {
                    return null;
                }

                MapPoint[] mapPoints = new MapPoint[iPoints.Length];
                for (int i = 0; i < iPoints.Length; i++)
                {
                    MapPoint mp = _pThematicMapViewModel.ConvScreenToLocation(iPoints[i]);
                    mapPoints[i] = mp;
                }

                var distance = _graphicModel.Distance(iPoints[0], iPoints[3]);

                if (iCompleteCircle)
                {
                    graphic = _propagationClubVM.BuildGeometryAsCompleteCircle(mapPoints, arcNumber);
                }
                else if (Math.Abs(distance) > 0)
                {
                    graphic = _propagationClubVM.BuildGeometryAsArcs(mapPoints, iAngleAperture, iAngleDirection, arcNumber, axisDirction);
                }
                else
                {
                    graphic = _propagationClubVM.BuildGeometryAsCirclePart(mapPoints, iAngleAperture, iAngleDirection, arcNumber, axisDirction);
                }

                ElementColor = iColor;
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Die Geometrie der Ausbreitungskeule konnte nicht erstellt werden.", "BuildGeometry", ex, null);
            }
            return graphic;
        }
        #endregion
    }
}
