/*
 * Builds a propagation club graphic from a mouse drag: one full inner circle element and three
 * sector elements that reach one, two and three thirds of the drag length. Each element is laid
 * out in screen coordinates pointing along +X from the start point. The combined outline is then
 * rotated about the start point to the drag direction and converted to map points. Parts holds the
 * elements, and BuildElementParts regenerates Points and MapPoints from them whenever the
 * direction or parts change.
 */
using Esri.ArcGISRuntime.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using JalreRia.ViewModels;
using System.Windows;
using System.Windows.Media;

namespace JalreRia.Models
{
    public class PropagationClub
    {
        #region Variables

        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private PThematicMapViewModel _pThematicMapViewModel;
        private GraphicModel _graphicModel;
        private PropagationClubViewModel _propagationClubVM;

        /// <summary>
        /// Filled by BuildNewElement in the order inner (blue), red, orange, yellow.
        /// </summary>
        private List<PropagationClubElement> _parts = new List<PropagationClubElement>();
        /// <summary>
        /// Screen outline points, ten per part, so four parts give 40; MapPoints holds their map
        /// conversions in the same order.
        /// </summary>
        private List<Point> _points = new List<Point>();
        private List<MapPoint> _mapPoints = new List<MapPoint>();

        #endregion Variables


        #region Properties
        public double AngleDirection { get; set; }

        public bool LinkToWind { get; set; }

        public bool CompleteCircle { get; set; }

        public List<PropagationClubElement> Parts
        {
            get { return _parts; }
            set { _parts = value; }
        }

        public List<Point> Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public List<MapPoint> MapPoints
        {
            get { return _mapPoints; }
            set { _mapPoints = value; }
        }

        #endregion

        #region Constructor
        internal PropagationClub(PThematicMapViewModel pThematicMapViewModel, GraphicModel graphicModel, PropagationClubViewModel propagationClubVM)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _graphicModel = graphicModel;
            _propagationClubVM = propagationClubVM;
        }
        #endregion


        #region Methods
        
        /// <summary>
        /// Parts is not cleared here, so each call appends four more elements. The direction is the
        /// drag angle plus 90 degrees, reduced by one 360 when it reaches 360: 300 becomes 390 and
        /// then 30.
        /// </summary>
        internal void BuildNewElement(Point mouseDownPos, Point mousePos)
        {
            double dDistance = Math.Abs(_graphicModel.Distance(mouseDownPos, mousePos));
            AngleDirection = _propagationClubVM.AngleBetween(mouseDownPos, mousePos) + 90;
            if (AngleDirection >= 360)
                AngleDirection -= 360;
            LinkToWind = false;
            CompleteCircle = false;

            //InnerElement
            PropagationClubElement pce;
            pce = new PropagationClubElement(_pThematicMapViewModel, _graphicModel, _propagationClubVM);
            pce.AngleAperture = 60;
            // The inner element reaches a fifth of the drag: a 150-pixel drag gives 30.
            pce.Distance = dDistance / 5;
            pce.InnerRadius = 10;
            pce.CompleteCircle = true;
            pce.Enabled = false;
            pce.ElementColor = Colors.Blue;
            Parts.Add(pce);

            double dFactor = 1;
            for (int i = 1; i <= 3; i++)
            {
                //Elements
                pce = new PropagationClubElement(_pThematicMapViewModel, _graphicModel, _propagationClubVM);
                pce.AngleAperture = 60;
                // dFactor runs 1, 2, 3, so a 150-pixel drag gives distances 50, 100 and 150.
                pce.Distance = dDistance * (dFactor / 3);
                dFactor++;
                pce.InnerRadius = 10;
                pce.CompleteCircle = false;
                pce.Enabled = true;
                switch (i)
                {
                    case 1:
                        pce.ElementColor = Colors.Red;
                        break;
                    case 2:
                        pce.ElementColor = Colors.Orange;
                        break;
                    case 3:
                        pce.ElementColor = Colors.Yellow;
                        break;
                }
                Parts.Add(pce);
            }

            BuildElementParts(mouseDownPos);
        }

        /// <summary>
        /// Rebuilds all points from Parts. Rotation must come before the map conversion so that the
        /// map points follow AngleDirection.
        /// </summary>
        internal void BuildElementParts(Point startPos)
        {
            Points.Clear();
            MapPoints.Clear();

            for (int i = 0; i <= Parts.Count - 1; i++)
                BuildPart(startPos, Parts.ElementAt(i));

            Matrix transform = new Matrix();
            double dAngleRotate = _graphicModel.ToRotateAngle(AngleDirection);
            transform.RotateAt(dAngleRotate, startPos.X, startPos.Y);
            List<Point> lstPoints = new List<Point>();
            foreach (Point point in Points)
            {
                lstPoints.Add(transform.Transform(point));
            }
            // Points is replaced by a new list rather than updated in place.
            Points = lstPoints;

            foreach (Point point in Points)
            {
                MapPoint mPoint = _graphicModel.ConvScreenToLocation(point);
                MapPoints.Add(mPoint);
            }
        }

        /// <summary>
        /// Appends ten points for one part. The apex sits left of the start so that the wedge edges
        /// pass InnerRadius above and below the start. dLen1 is the radius of the circle inscribed
        /// in the wedge whose far edge lies at Distance from the start. With aperture 60, radius 10
        /// and distance 50: the apex is at X-17.32, iDistance is 67.32 and dLen1 is 22.44.
        /// </summary>
        private void BuildPart(System.Windows.Point iStartPos, PropagationClubElement part)
        {
            //StartPunkt der Gesamtlänge. Von hier geht die erste Linie aus
            //Diese Linie ist so lang, daß der Innerradius das Ende bildet
            //Danach den Beginn der inneren Kreislinie
            //Ende des Innerkreises

            Point oOuterPointLeft = new Point(iStartPos.X - part.InnerRadius / Math.Tan(_propagationClubVM.DegreeToRadians(part.AngleAperture / 2)), iStartPos.Y);

            double iDistance = part.Distance + (iStartPos.X - oOuterPointLeft.X);
            double dLen1 = iDistance * Math.Sin(_propagationClubVM.DegreeToRadians(part.AngleAperture / 2)) / (1 + Math.Sin(_propagationClubVM.DegreeToRadians(part.AngleAperture / 2)));


            // 1 - StartLine
            Point p1Line = new Point(iStartPos.X, iStartPos.Y);
            Points.Add(p1Line);

            // 2 - StartAnfangskreis
            Point p2Line = new Point(iStartPos.X + part.Distance - dLen1, iStartPos.Y);
            Points.Add(p2Line);

            // 3 - EndAnfangskreis
            Point p3Line = new Point(iStartPos.X + part.Distance, iStartPos.Y);
            Points.Add(p3Line);

            //1 Oberer Winkelstart
            Point p4 = GetPt(-part.AngleAperture / 2, part.InnerRadius / Math.Sin(_propagationClubVM.DegreeToRadians(part.AngleAperture / 2)), oOuterPointLeft);
            Points.Add(p4);

            //2 Oberer Winkel nach außen
            Point p5 = GetPt(-part.AngleAperture / 2, Math.Sin(_propagationClubVM.DegreeToRadians(90 - part.AngleAperture / 2)) * (iDistance - dLen1), oOuterPointLeft);
            Points.Add(p5);

            //3 Unterer Winkel nach außen
            Point p6 = GetPt(part.AngleAperture / 2, Math.Sin(_propagationClubVM.DegreeToRadians(90 - part.AngleAperture / 2)) * (iDistance - dLen1), oOuterPointLeft);
            Points.Add(p6);

            //4 Unterer Winkelstart
            Point p7 = GetPt(part.AngleAperture / 2, part.InnerRadius / Math.Sin(_propagationClubVM.DegreeToRadians(part.AngleAperture / 2)), oOuterPointLeft);
            Points.Add(p7);

            //5 Endpunkt vor dem Inneren Gesamtelement nach links versetzt
            Point p8 = new Point(iStartPos.X - part.InnerRadius, iStartPos.Y);
            Points.Add(p8);

            //6 Endpunkt Circle

            //Spezielle Winkelberechnung Kosinussatz
            //Strecke = SQRT((a^2) + (b^2) -2 *a *b *Cos(γ))
            //https://www.onlinemathe.de/mathe/aufgaben-vektorrechnung-winkel-entfernung#Abstand%20zwischen%20Vektoren%20mit%20Hilfe%20des%20Kosinussatzes%20berechnen

            double a, b;
            b = _graphicModel.Distance(p1Line, p4);
            a = part.InnerRadius;
            Point c = p1Line;
            // Angles are 90 plus and 270 minus half the aperture; with 60 that is 120 and 240
            // degrees. The two points lie on the inner circle behind the start at (X-5, Y±8.66).
            double i180Sector = 180 - part.AngleAperture;
            double iLinksAussen = 180 - i180Sector / 2;
            double iLinksInnen = 180 + i180Sector / 2;

            double dCosWinkeL1X = Math.Cos(_propagationClubVM.DegreeToRadians(iLinksAussen));
            double dCosWinkeL1Y = Math.Sin(_propagationClubVM.DegreeToRadians(iLinksAussen));
            double x1CirclePartLeftAussen = c.X + dCosWinkeL1X * a;
            double y1CirclePartLeftAussen = c.Y + dCosWinkeL1Y * a;
            Point oCir1 = new Point(x1CirclePartLeftAussen, y1CirclePartLeftAussen);
            Points.Add(oCir1);

            double dCosWinkeLrX = Math.Cos(_propagationClubVM.DegreeToRadians(iLinksInnen));
            double dCosWinkeLrY = Math.Sin(_propagationClubVM.DegreeToRadians(iLinksInnen));
            double x2CirclePartLeftInnen = c.X + dCosWinkeLrX * a;
            double y2CirclePartLeftInnen = c.Y + dCosWinkeLrY * a;
            Point oCir2 = new Point(x2CirclePartLeftInnen, y2CirclePartLeftInnen);
            Points.Add(oCir2);
        }


        /// <summary>
        /// Converts a polar offset (degrees, length) to a point relative to iStartPoint. Screen Y
        /// grows downward, so negative angles lie above the axis.
        /// </summary>
        private Point GetPt(double iAngle, double iDistance, System.Windows.Point iStartPoint)
        {
            Point p = new Point(Math.Cos(_propagationClubVM.DegreeToRadians(iAngle)) * iDistance, Math.Sin(_propagationClubVM.DegreeToRadians(iAngle)) * iDistance);
            p.X = p.X + iStartPoint.X;
            p.Y = p.Y + iStartPoint.Y;
            return p;
        }
        #endregion
    }
}
