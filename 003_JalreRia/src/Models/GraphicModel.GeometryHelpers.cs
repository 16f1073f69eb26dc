/*
 * Helpers for the graphic model that edit tactical-symbol attributes through modal dialogs,
 * compute angles, distances and bounding corners from map or screen points, refresh geodesic
 * length and area labels, and manage hazard plates and circle info across their lifetime. Most
 * geometry results are built in the spatial reference supplied by _pThematicMapViewModel, which
 * also owns the graphics overlays and the graphic collection list that hazard plates are added to
 * and removed from. Dialog-driven methods change a graphic or plate only after the user confirms
 * with OK. The after-moving methods take a caller-owned dictionary keyed by GUID, so a plate or
 * circle shared by several graphics is recalculated only once per pass.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TCAMShared.Data;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.UserControls;
using JalreRia.ViewModels;
using static JalreRia.Helpers.GraphicsUtil;
using System.Windows;


namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region member functions

        /// <summary>
        /// Fills the property dialog from the graphic's string attributes, shows it modally, and
        /// writes the edited values back only on OK; returns true only in that case, and false for
        /// a null graphic or a cancelled dialog.
        /// </summary>
        internal bool ShowEigenschaftenDialog(Graphic graphic, string symbolText)
        {
            bool modified = false;
            if (graphic != null)
            {
                string kurzBezeichnung = graphic.GetGraphicAttributeNullSafe("Kurzbezeichnung");
                string bemerkung = graphic.GetGraphicAttributeNullSafe("Bemerkung");
                string einsatzstaerke1 = graphic.GetGraphicAttributeNullSafe("Einsatzstaerke_1");
                string einsatzstaerke2 = graphic.GetGraphicAttributeNullSafe("Einsatzstaerke_2");
                string einsatzstaerke3 = graphic.GetGraphicAttributeNullSafe("Einsatzstaerke_3");
                string ausgeruecktDate = graphic.GetGraphicAttributeNullSafe("AusgeruecktDate");
                string ausgeruecktUhrzeit = graphic.GetGraphicAttributeNullSafe("AusgeruecktUhrzeit");
                string einsatzstelleDate = graphic.GetGraphicAttributeNullSafe("EinsatzstelleDate");
                string einsatzstelleUhrzeit = graphic.GetGraphicAttributeNullSafe("EinsatzstelleUhrzeit");
                string eingeruecktDate = graphic.GetGraphicAttributeNullSafe("EingeruecktDate");
                string eingeruecktUhrzeit = graphic.GetGraphicAttributeNullSafe("EingeruecktUhrzeit");

                // Entries that do not parse count as 0, so "3", "x" and "4" give 7; the sum is
                // only displayed and is never written back as an attribute.
                int einsatzstaerkeTotal = einsatzstaerke1.TryParseIntWithDefault(0) + einsatzstaerke2.TryParseIntWithDefault(0) + einsatzstaerke3.TryParseIntWithDefault(0);

                EigenschaftDialog dialog = new EigenschaftDialog();
                dialog.Owner = App.Current.MainWindow;
                // The short-name box is filled from the symbolText argument, not from the stored
                // Kurzbezeichnung attribute.
                dialog.KurzbezeichnungTextBox.Text = symbolText;
                dialog.KurzbezeichnungTextBox.Focus();
                dialog.BemerkungTextBox.Text = bemerkung;
                dialog.EinsatzstaerkeTextBox1.Text = einsatzstaerke1;
                dialog.EinsatzstaerkeTextBox2.Text = einsatzstaerke2;
                dialog.EinsatzstaerkeTextBox3.Text = einsatzstaerke3;
                // A total of 0 leaves the fourth box at its default text instead of showing "0".
                if (einsatzstaerkeTotal > 0)
                    dialog.EinsatzstaerkeTextBox4.Text = einsatzstaerkeTotal.ToString();

                if (!String.IsNullOrWhiteSpace(ausgeruecktDate))
                {
                    // DateTime.Parse uses the current culture; a stored value it cannot read is
                    // logged and the picker is left unset, so the dialog still opens.
                    try
                    {
                        dialog.AusgeruecktDatePicker.SelectedDate = DateTime.Parse(ausgeruecktDate);
                    }
                    catch (Exception)
                    {
                        _logger.Warn("GraphicsUtil.ShowEigenschaftenDialog.ausgeruecktDate: " + ausgeruecktDate);
                    }
                }
                // Times are carried as free text and are not validated here.
                dialog.AusgeruecktUhrzeit.Text = ausgeruecktUhrzeit;

                if (!String.IsNullOrWhiteSpace(einsatzstelleDate))
                {
                    try
                    {
                        dialog.EinsatzstelleDatePicker.SelectedDate = DateTime.Parse(einsatzstelleDate);
                    }
                    catch (Exception)
                    {
                        _logger.Warn("GraphicsUtil.ShowEigenschaftenDialog.einsatzstelleDate: " + einsatzstelleDate);
                    }
                }
                dialog.EinsatzstelleUhrzeit.Text = einsatzstelleUhrzeit;

                if (!String.IsNullOrWhiteSpace(eingeruecktDate))
                {
                    try
                    {
                        dialog.EingeruecktDatePicker.SelectedDate = DateTime.Parse(eingeruecktDate);
                    }
                    catch (Exception)
                    {
                        _logger.Warn("GraphicsUtil.ShowEigenschaftenDialog.eingeruecktDate: " + eingeruecktDate);
                    }
                }
                dialog.EingeruecktUhrzeit.Text = eingeruecktUhrzeit;

                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    // The write-back happens only after confirmation, so cancelling leaves every
                    // attribute as it was.
                    graphic.SetGraphicAttributeNullSafe("Kurzbezeichnung", dialog.KurzbezeichnungTextBox.Text);
                    graphic.SetGraphicAttributeNullSafe("Bemerkung", dialog.BemerkungTextBox.Text);
                    graphic.SetGraphicAttributeNullSafe("Einsatzstaerke_1", dialog.EinsatzstaerkeTextBox1.Text);
                    graphic.SetGraphicAttributeNullSafe("Einsatzstaerke_2", dialog.EinsatzstaerkeTextBox2.Text);
                    graphic.SetGraphicAttributeNullSafe("Einsatzstaerke_3", dialog.EinsatzstaerkeTextBox3.Text);
                    // Dates are stored with ToShortDateString in the current culture, which is the
                    // format DateTime.Parse reads back on the next open; a cleared picker stores
                    // an empty string, so the attribute is emptied rather than keeping its old
                    // value.
                    if (dialog.AusgeruecktDatePicker.SelectedDate.HasValue)
                        graphic.SetGraphicAttributeNullSafe("AusgeruecktDate", dialog.AusgeruecktDatePicker.SelectedDate.Value.ToShortDateString());
                    else
                        graphic.SetGraphicAttributeNullSafe("AusgeruecktDate","");
                    graphic.SetGraphicAttributeNullSafe("AusgeruecktUhrzeit", dialog.AusgeruecktUhrzeit.Text);
                    if (dialog.EinsatzstelleDatePicker.SelectedDate.HasValue)
                        graphic.SetGraphicAttributeNullSafe("EinsatzstelleDate", dialog.EinsatzstelleDatePicker.SelectedDate.Value.ToShortDateString());
                    else
                        graphic.SetGraphicAttributeNullSafe("EinsatzstelleDate", "");
                    graphic.SetGraphicAttributeNullSafe("EinsatzstelleUhrzeit", dialog.EinsatzstelleUhrzeit.Text);
                    if (dialog.EingeruecktDatePicker.SelectedDate.HasValue)
                        graphic.SetGraphicAttributeNullSafe("EingeruecktDate", dialog.EingeruecktDatePicker.SelectedDate.Value.ToShortDateString());
                    else
                        graphic.SetGraphicAttributeNullSafe("EingeruecktDate", "");
                    graphic.SetGraphicAttributeNullSafe("EingeruecktUhrzeit", dialog.EingeruecktUhrzeit.Text);

                    // Passes the new short name and remark on after the attributes are stored; the
                    // remaining arguments are null or false.
                    ChangeTacSymDamageAccount(graphic, null, null, dialog.KurzbezeichnungTextBox.Text, dialog.BemerkungTextBox.Text, false, false, null, null);

                    modified = true;
                }
            }
            return modified;
        }

        /// <summary>
        /// Returns a bearing in degrees, measured clockwise from straight up, from center to
        /// midTopPoint. With center (0,0): (1,1) gives 45, (1,-1) gives 135, (-1,1) gives -45 and
        /// (-1,-1) gives -135.
        /// </summary>
        internal double GetAngle(MapPoint center, MapPoint midTopPoint)
        {
            double angle = 0;
            // When both X values are equal the division is skipped and the angle stays 0, whether
            // the point lies above or below.
            if (center.X != midTopPoint.X)
            {
                // Atan of the slope only covers -90 to 90 degrees; the quadrant checks below turn
                // it into the bearing. A slope of 0 (equal Y) keeps the angle at 0.
                angle = Math.Atan((midTopPoint.Y - center.Y) / (midTopPoint.X - center.X)) * 180 / Math.PI;
                if (angle > 0)
                {
                    if (midTopPoint.X > center.X && midTopPoint.Y > center.Y)
                    {
                        // Upper-right quadrant: atan 45 becomes 90 - 45 = 45.
                        angle = 90 - angle;
                    }
                    else if (midTopPoint.X < center.X && midTopPoint.Y < center.Y)
                    {
                        // Lower-left quadrant: atan 45 becomes -(90 + 45) = -135.
                        angle = -1 * (90 + angle);
                    }
                }
                else if (angle < 0)
                {
                    if (midTopPoint.X < center.X && midTopPoint.Y > center.Y)
                    {
                        // Upper-left quadrant: atan -45 becomes -(90 - 45) = -45.
                        angle = -1 * (90 + angle);
                    }
                    else if (midTopPoint.X > center.X && midTopPoint.Y < center.Y)
                    {
                        // Lower-right quadrant: atan -45 becomes 90 + 45 = 135.
                        angle = 90 - angle;
                    }
                }
            }
            return angle;
        }

        /// <summary>
        /// Same quadrant mapping as GetAngle, applied to WPF points instead of map points, with the
        /// raw atan value and the final angle both written to the debug log.
        /// </summary>
        internal double GetAngleBetweenPoints(System.Windows.Point center, System.Windows.Point midTopPoint)
        {
            double angle = 0;
            if (center.X != midTopPoint.X)
            {
                angle = Math.Atan((midTopPoint.Y - center.Y) / (midTopPoint.X - center.X)) * 180 / Math.PI;
                _logger.Debug("<<< GetAngleBetweenPoints 1 (-90<a<90??) angle=" + angle.ToString());


                if (angle > 0)
                {
                    if (midTopPoint.X > center.X && midTopPoint.Y > center.Y)
                    {
                        angle = 90 - angle;
                    }
                    else if (midTopPoint.X < center.X && midTopPoint.Y < center.Y)
                    {
                        angle = -1 * (90 + angle);
                    }
                }
                else if (angle < 0)
                {
                    if (midTopPoint.X < center.X && midTopPoint.Y > center.Y)
                    {
                        angle = -1 * (90 + angle);
                    }
                    else if (midTopPoint.X > center.X && midTopPoint.Y < center.Y)
                    {
                        angle = 90 - angle;
                    }
                }
            }
            _logger.Debug("<<< GetAngleBetweenPoints 2 angle=" + angle.ToString());
            return angle;
        }

        /// <summary>
        /// Euclidean distance; Max minus Min gives the absolute difference on each axis, so (0,0)
        /// and (3,4) give 5.
        /// </summary>
        internal double Distance(System.Windows.Point a, System.Windows.Point b)
        {
            double xDiff = Math.Max(a.X, b.X) - Math.Min(a.X, b.X);
            double yDiff = Math.Max(a.Y, b.Y) - Math.Min(a.Y, b.Y);
            return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }

        /// <summary>
        /// Returns the first vertex of the first ring of the outline polygon, whatever its
        /// position; a geometry that is not a Polygon fails the cast.
        /// </summary>
        internal MapPoint GetLeftTopPointForText(OutlineGraphic outlineGraphic)
        {
            return ((Polygon)outlineGraphic.Geometry).Parts[0].GetPoints().ToList().ElementAt(0);
        }

        /**
         * outlineGraphic: source graphic
         */
        private List<MapPoint> GetExtentVertex(OutlineGraphic outlineGraphic)
        {
            List<MapPoint> mp = new List<MapPoint>();

            // Only the polygon's extent is used for the result: its top-left corner (XMin, YMax)
            // and bottom-right corner (XMax, YMin) are handed to GetPointCollection.
            Polygon sourcePolygon = outlineGraphic.Geometry as Polygon;
            List<MapPoint> mapPoints = sourcePolygon.Parts[0].GetPoints().ToList() as List<MapPoint>;
            Envelope firstExtent = sourcePolygon.Extent;

            MapPoint center = firstExtent.GetCenter();
            MapPoint p = new MapPoint(firstExtent.XMin, firstExtent.YMax, _pThematicMapViewModel.GetSpatialReference());
            MapPoint p1 = new MapPoint(firstExtent.XMax, firstExtent.YMin, _pThematicMapViewModel.GetSpatialReference());
            MapPoint midTopPoint = new MapPoint(firstExtent.XMin + (firstExtent.Width / 2), firstExtent.YMax, _pThematicMapViewModel.GetSpatialReference());
            double angle = GetAngle(center, midTopPoint);

            return GetPointCollection(p, p1).ToList<MapPoint>();
        }

        /// <summary>
        /// Returns {min, max} corners taken from the actual vertices of the first part only; a
        /// point gives the same point twice, and a null graphic, null geometry or any other
        /// geometry type gives null.
        /// </summary>
        internal MapPoint[] GetOutlineMinMaxPointsByVertex(Graphic graphic)
        {
            if (graphic != null && graphic.Geometry != null)
            {
                GeometryType geometryType = graphic.Geometry.GeometryType;
                if (geometryType == GeometryType.Point)
                {
                    MapPoint mapPoint = graphic.Geometry as MapPoint;
                    return new MapPoint[] { mapPoint, mapPoint };
                }
                else if (geometryType == GeometryType.Polygon)
                {
                    IEnumerable<MapPoint> mapPoints = ((Polygon)(graphic.Geometry as Polygon)).Parts[0].GetPoints();
                    return GetMinMaxPointsByVertex(mapPoints);
                }
                else if (geometryType == GeometryType.Polyline)
                {
                    IEnumerable<MapPoint> mapPoints = ((Polyline)(graphic.Geometry as Polyline)).Parts[0].GetPoints();
                    return GetMinMaxPointsByVertex(mapPoints);
                }
            }
            return null;
        }

        /*
         * mapPoints: maps point collection
         */
        private MapPoint[] GetMinMaxPointsByVertex(IEnumerable<MapPoint> mapPoints)
        {
            // Scans the vertices for the smallest and largest X and Y and returns them as a
            // lower-left and upper-right MapPoint in the view model's spatial reference.
            MapPoint[] p = new MapPoint[2];
            // A value of -1 marks "not yet set", so the first vertex initialises all four values;
            // with no vertices the result is two points at (-1, -1).
            double xMin = -1;
            double yMin = -1;
            double xMax = -1;
            double yMax = -1;

            if (mapPoints.ToList().Count > 0)
            {
                foreach (var mp in mapPoints)
                {
                    if (xMin == -1)
                        xMin = mp.X;
                    else
                    {
                        if (mp.X < xMin)
                            xMin = mp.X;
                    }

                    // find yMin
                    if (yMin == -1)
                        yMin = mp.Y;
                    else
                    {
                        if (mp.Y < yMin)
                            yMin = mp.Y;
                    }

                    // find xMax
                    if (xMax == -1)
                        xMax = mp.X;
                    else
                    {
                        if (mp.X > xMax)
                            xMax = mp.X;
                    }

                    // find yMax
                    if (yMax == -1)
                        yMax = mp.Y;
                    else
                    {
                        if (mp.Y > yMax)
                            yMax = mp.Y;
                    }
                }
            }
            p[0] = new MapPoint(xMin, yMin, _pThematicMapViewModel.GetSpatialReference());
            p[1] = new MapPoint(xMax, yMax, _pThematicMapViewModel.GetSpatialReference());
            return p;
        }

        /// <summary>
        /// Same vertex scan as GetMinMaxPointsByVertex, including the -1 start value and the (-1,
        /// -1) result for an empty sequence.
        /// </summary>
        private MapPoint[] GetMinMaxVertex(IEnumerable<MapPoint> mapPoints)
        {
            MapPoint[] p = new MapPoint[2];
            double xMin = -1;
            double yMin = -1;
            double xMax = -1;
            double yMax = -1;

            if (mapPoints.ToList().Count > 0)
            {
                foreach (var mp in mapPoints)
                {
                    if (xMin == -1)
                        xMin = mp.X;
                    else
                    {
                        if (mp.X < xMin)
                            xMin = mp.X;
                    }

                    // find yMin
                    if (yMin == -1)
                        yMin = mp.Y;
                    else
                    {
                        if (mp.Y < yMin)
                            yMin = mp.Y;
                    }

                    // find xMax
                    if (xMax == -1)
                        xMax = mp.X;
                    else
                    {
                        if (mp.X > xMax)
                            xMax = mp.X;
                    }

                    // find yMax
                    if (yMax == -1)
                        yMax = mp.Y;
                    else
                    {
                        if (mp.Y > yMax)
                            yMax = mp.Y;
                    }
                }
            }
            p[0] = new MapPoint(xMin, yMin, _pThematicMapViewModel.GetSpatialReference());
            p[1] = new MapPoint(xMax, yMax, _pThematicMapViewModel.GetSpatialReference());
            return p;
        }


        /// <summary>
        /// Subtracts 90 and then adds 360 until the value exceeds 360, so the result is always in
        /// (360, 720]; for example 45 gives -45, then 315, then 675.
        /// </summary>
        internal double ToRotateAngle(double iAngle)
        {
            double a = iAngle - 90;
            for (; a <= 360; a += 360) ;
            return a;
        }


        /// <summary>
        /// Returns the child key list for a group key only when the key exists and its list is
        /// non-empty; otherwise null. The empty list created here is replaced by TryGetValue.
        /// </summary>
        internal List<string> FindChildrenKeyList(string hitGroupKey, Dictionary<string, List<string>> groupingBoxHierarchyDict)
        {
            List<string> list = null;
            if (groupingBoxHierarchyDict.ContainsKey(hitGroupKey))
            {
                List<string> cList = new List<string>();
                if (groupingBoxHierarchyDict.TryGetValue(hitGroupKey, out cList))
                {
                    if (cList.Count > 0)
                        list = cList;
                }
            }
            return list;
        }

        /// <summary>
        /// Turns an envelope into a {lower-left, upper-right} MapPoint pair in the view model's
        /// spatial reference.
        /// </summary>
        internal MapPoint[] GetMinMaxPoints(Envelope extent)
        {
            MapPoint[] mp = new MapPoint[] { new MapPoint(extent.XMin, extent.YMin, _pThematicMapViewModel.GetSpatialReference()), new MapPoint(extent.XMax, extent.YMax, _pThematicMapViewModel.GetSpatialReference()) };
            return mp;
        }

        /// <summary>
        /// Envelope-based counterpart of GetOutlineMinMaxPointsByVertex: polygons and polylines use
        /// the whole geometry's extent, which covers every part and not just the first.
        /// </summary>
        internal MapPoint[] GetOutlineMinMaxPoints(Graphic graphic)
        {
            if (graphic != null && graphic.Geometry != null)
            {
                GeometryType geometryType = graphic.Geometry.GeometryType;
                if (geometryType == GeometryType.Point)
                {
                    MapPoint mapPoint = graphic.Geometry as MapPoint;
                    return new MapPoint[] { mapPoint, mapPoint };
                }
                else if (geometryType == GeometryType.Polygon)
                {
                    MapPoint[] mapPoints = null;
                    Envelope newEnvelope = graphic.Geometry.Extent;
                    // A missing extent gives null instead of a pair of corner points.
                    if (newEnvelope != null)
                        mapPoints = GetMinMaxPoints(newEnvelope);

                    return mapPoints;
                }
                else if (geometryType == GeometryType.Polyline)
                {
                    MapPoint[] mapPoints = null;

                    Envelope newEnvelope = graphic.Geometry.Extent;
                    if (newEnvelope != null)
                        mapPoints = GetMinMaxPoints(newEnvelope);
                    return mapPoints;
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes the label of a graphic that already carries a Length or Area attribute;
        /// graphics without either are left alone.
        /// </summary>
        internal void UpdateLengthOrArea(Graphic graphic)
        {
            if (graphic != null && graphic.Geometry != null)
            {
                if (graphic.Attributes["Length"] != null || graphic.Attributes["Area"] != null)
                {
                    GeometryType geometryType = graphic.Geometry.GeometryType;
                    if (geometryType == GeometryType.Polygon)
                    {
                        // Geodesic area, formatted with "N2" in the current culture, so 1234.567
                        // shows as "1,234.57 m²" under an English culture; 0 stays "0.00" with no
                        // unit.
                        var area = GeometryEngine.GeodesicArea(graphic.Geometry);
                        string areaString = area.ToString("N2");
                        if (area > 0)
                        {
                            areaString = area.ToString("N2") + " m²";
                        }

                        graphic.Attributes["Area"] = areaString;

                    }
                    else if (geometryType == GeometryType.Polyline)
                    {
                        // Geodesic length; values above 0 get "N2" plus " m", while 0 keeps the
                        // default ToString form "0" with no unit.
                        var length = GeometryEngine.GeodesicLength(graphic.Geometry);
                        string lengthString = length.ToString();
                        if (length > 0)
                        {
                            lengthString = length.ToString("N2") + " m";
                        }
                        graphic.Attributes["Length"] = lengthString;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both plate numbers, asks for new values in the dialog and, only on OK, resizes
        /// the text and adds the plate's graphics to the element overlay and to the shared graphic
        /// collection list.
        /// </summary>
        internal void CreateHazardPlate(HazardPlate hazardPlate)
        {
            if (hazardPlate != null)
            {
                hazardPlate.UpperElement.NumberText = "";
                hazardPlate.LowerElement.NumberText = "";
                if (ShowHazardPlateDialog(hazardPlate))
                {
                    hazardPlate.UpdateHazardPlateTextFontSize();
                    GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                    List<Graphic> graphicList = new List<Graphic>();

                    // AddHazardPlateToLayer only fills graphicList here; the same list is then
                    // added to both the overlay and the collection list, so the two stay in step.
                    AddHazardPlateToLayer(hazardPlate, GeometryTypeEnum.ElementEinsatzstelleGeoStatusWarnung.ToString(), null, graphicList, graphicsOverlay);
                    graphicsOverlay.AddGraphicsToGraphicsOverlay(graphicList);
                    _pThematicMapViewModel.GetGraphicCollectionList().AddRange(graphicList);
                }
            }
        }


        /// <summary>
        /// After a move, recalculates the plate's anchor points from its two rectangles; the
        /// dictionary keeps a plate shared by several graphics from being processed more than once
        /// in the same pass.
        /// </summary>
        internal void ChangeHazardPlateAfterMoving(Graphic graphic, Dictionary<string, HazardPlate> HazardPlateIdDic)
        {
            if (graphic.Attributes["HazardPlateGuid"] != null && graphic.Attributes["HazardPlate"] != null)
            {
                string hazardPlateIdString = graphic.Attributes["HazardPlateGuid"].ToString();
                if (!HazardPlateIdDic.ContainsKey(hazardPlateIdString))
                {
                    HazardPlate hazardPlate = (HazardPlate)graphic.Attributes["HazardPlate"];
                    if (hazardPlate != null)
                    {
                        var upperPlateEnvelope = hazardPlate.UpperElement.RectGraphic.Geometry.Extent;
                        var lowerPlateEnvelope = hazardPlate.LowerElement.RectGraphic.Geometry.Extent;
                        // StartPoint is the top-left of the upper rectangle and EndPoint the
                        // bottom-right of the lower rectangle, so together they span the whole
                        // plate.
                        hazardPlate.StartPoint = new MapPoint(upperPlateEnvelope.XMin, upperPlateEnvelope.YMax, _pThematicMapViewModel.GetSpatialReference());
                        hazardPlate.EndPoint = new MapPoint(lowerPlateEnvelope.XMax, lowerPlateEnvelope.YMin, _pThematicMapViewModel.GetSpatialReference());
                    }
                    // The GUID is recorded even when the plate is null, so later graphics with the
                    // same GUID are skipped.
                    HazardPlateIdDic.Add(hazardPlateIdString, hazardPlate);
                }
            }
        }

        /// <summary>
        /// Circle counterpart of ChangeHazardPlateAfterMoving: the first graphic seen for a GUID
        /// sets the circle's Center to the centre of its centre graphic's extent.
        /// </summary>
        private void ChangeCircleInfoAfterMoving(Graphic graphic, Dictionary<string, CircleInfo> circleInfoIdDic)
        {
            if (graphic.Attributes["CircleInfoGuid"] != null && graphic.Attributes["CircleInfo"] != null)
            {
                string circleInfoIdString = graphic.Attributes["CircleInfoGuid"].ToString();
                if (!circleInfoIdDic.ContainsKey(circleInfoIdString))
                {
                    CircleInfo circleInfo = (CircleInfo)graphic.Attributes["CircleInfo"];
                    if (circleInfo != null && circleInfo.CenterGraphic != null)
                    {
                        var tmpCenter = circleInfo.CenterGraphic.Geometry.Extent.GetCenter();
                        circleInfo.Center = tmpCenter;
                    }
                    // Recorded even when there is no centre graphic, so later graphics with the
                    // same GUID are not re-examined.
                    circleInfoIdDic.Add(circleInfoIdString, circleInfo);
                }
            }
        }

        /// <summary>
        /// Shows the plate dialog modally over the main window; returns true only for an explicit
        /// OK, so a false or null dialog result both give false.
        /// </summary>
        internal Boolean ShowHazardPlateDialog(HazardPlate dangerSign)
        {
            Boolean result = false;
            HazardPlateDialog dialog = new HazardPlateDialog(dangerSign);
            dialog.Owner = App.Current.MainWindow;
            dialog.HazardIdNumberTextBox.Focus();
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Reopens the dialog for an existing plate stored in the graphic's attributes and resizes
        /// its text only when the user confirms.
        /// </summary>
        internal void EditHazardPlate(Graphic gHazardPlate)
        {
            if (gHazardPlate.Attributes["HazardPlate"] != null)
            {
                HazardPlate hazardPlate = (HazardPlate)gHazardPlate.Attributes["HazardPlate"];
                if (ShowHazardPlateDialog(hazardPlate))
                {
                    hazardPlate.UpdateHazardPlateTextFontSize();
                }
            }
        }

        /// <summary>
        /// Passes the edited outline graphic to its hazard plate so the plate can follow the new
        /// outline; it acts only when both plate attributes are set.
        /// </summary>
        internal void UpdateHazardPlateAfterEdit(Graphic graphic)
        {
            OutlineGraphic mg = (OutlineGraphic)graphic as OutlineGraphic;
            if (mg != null)
            {
                if (graphic.Attributes["HazardPlate"] != null && graphic.Attributes["HazardPlateGuid"] != null)
                {
                    HazardPlate hazardPlate = (HazardPlate)graphic.Attributes["HazardPlate"];
                    if (hazardPlate != null)
                    {
                        hazardPlate.UpdateHazardPlateAfterEdit(mg);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every graphic belonging to the plate from the overlay named in its
        /// GraphicsOverlayId attribute and from the shared collection list, so the plate disappears
        /// from the map and from later processing.
        /// </summary>
        internal void DeleteHazardPlate(Graphic graphic)
        {
            if (graphic.Attributes["HazardPlateGuid"] != null)
            {
                IEnumerable<Graphic> graphicsAllMembers = FindAllHazardPlateMembers(graphic);
                foreach (Graphic gMember in graphicsAllMembers)
                {
                    string overlayIdString = gMember.Attributes["GraphicsOverlayId"].ToString();
                    // A blank overlay id skips the overlay removal, but the graphic is still taken
                    // out of the collection list below.
                    if (!string.IsNullOrWhiteSpace(overlayIdString))
                    {
                        GraphicsOverlay overlay = _pThematicMapViewModel.GetGraphicsOverlay(overlayIdString);
                        if (overlay != null)
                        {
                            overlay.Graphics.Remove(gMember);
                        }
                    }

                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(gMember);
                }
            }
            // Runs even when the graphic has no plate GUID, so the border indicator is hidden in
            // every case.
            _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
        }


        #endregion
    }
}
