/*
 * Rebuilds map graphics from a saved XML document and answers queries over grouping boxes.
 * CreateGraphicObjectsFromXmlDocument walks the children of the first Graphics element and picks a
 * branch by element name. Each branch gathers that element's fields, builds geometries in the view
 * model's spatial reference and hands them to an Add helper, together with the shared result list
 * and the element overlay. Grouping boxes and the GroupingBoxHierarchy element fill two
 * dictionaries keyed by group key, which the group query methods later read recursively to collect
 * a box's graphics. GetCoordinateByClick separately runs a loop of map-point picks that pins the
 * latest click.
 */
using Fluent;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using NLog;
using JalreRia.Data;
using JalreRia.ViewModels;
using JalreRia.Views;
using JalreRia.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using Application = System.Windows.Application;
using System.IO.Compression;

using Microsoft.VisualBasic;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;


namespace JalreRia.Models
{
    /// <summary>
    /// Represents a model to interact with graphic objects in GraphicsOverlay
    /// </summary>
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region XML - Deserialize GraphicsOverlay from XML

        /// <summary>
        /// Returns the graphics restored from xmlDocument. Each child of the Graphics element
        /// enters at most one branch, because the element names tested are distinct. The fields
        /// parsed in that branch go to an Add helper along with restoredGraphics and the element
        /// overlay, and then the running _lastMaxZIndex and _lastMinZIndex bounds are widened.
        /// Awaiting AddTacticalSymbolAsync inside the loop means each tactical symbol is finished
        /// before the next element is read.
        /// </summary>
        async Task<List<Graphic>> CreateGraphicObjectsFromXmlDocument(XmlDocument xmlDocument)
        {

            // Passed to each Add helper below and returned as is, so if the loop stops on an
            // exception the caller still gets whatever had been added before it.
            List<Graphic> restoredGraphics = new List<Graphic>();

            #region Load Graphics from XML

            // Fetched once and passed to each of the adding calls below, so all of them work
            // against the same overlay instance.
            GraphicsOverlay elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();

            //Get the graphic nodes
            XmlNodeList graphicsNodes = xmlDocument.GetElementsByTagName("Graphics");
            // Only the first Graphics element is read, and any further ones are ignored. If the
            // document has none, Item(0) returns null, and the ChildNodes access below throws
            // before the try block is entered, so that exception reaches the caller.
            XmlNode graphicsNode = graphicsNodes.Item(0);

            // Icon file names stored in the XML are appended to this directory as plain strings,
            // so they resolve against the executable's folder rather than the current working
            // directory.
            string pathToBinaryFile = AppDomain.CurrentDomain.BaseDirectory; // path to the current location of the exe file
            _logger.Debug("GraphicModel.RestoreGraphicObjectsFromXmlDocument.PathToExe: " + pathToBinaryFile);

            // ChildNodes includes every node type, so comments or whitespace text between graphic
            // elements also pass through the loop. They match no branch but still reach the
            // z-index update with zIndex 0.
            XmlNodeList graphicList = graphicsNode.ChildNodes;


            // One try covers the whole loop. A parse error, a missing positional child or a
            // duplicate dictionary key ends restoring at that element, is logged, and the graphics
            // collected so far are returned.
            try
            {
                // For every graphic in the list
                foreach (XmlNode graphicNode in graphicList)
                {


                    // Shared by the PointList parsers below; each point overwrites both values
                    // before they are used.
                    double pointX = 0.0;
                    double pointY = 0.0;

                    // Reset for every element so that values never carry over between graphics. An
                    // element without a ZIndex child keeps zIndex 0, which still counts in the
                    // min/max update at the end of the loop.
                    string geometryType = "";
                    string groupKey = "";
                    int zIndex = 0;

                    #region HazardPlate

                    // Hazard plate: two anchor points, a font size and two texts. Children may
                    // appear in any order because each one is matched by name; a missing child
                    // keeps its default of 0 or an empty string.
                    if (graphicNode.Name == "HazardPlateSymbol")
                    {
                        double fontSize = 0.0;

                        string upperText = "";
                        string lowerText = "";

                        double startPointX = 0.0;
                        double startPointY = 0.0;
                        double endPointX = 0.0;
                        double endPointY = 0.0;

                        HazardPlate customHazardPlate;

                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                // The group key is passed on to the Add helper; the group query
                                // methods further down look graphics up by this same key.
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                // int.Parse and double.Parse use the current culture. For example,
                                // under a culture whose decimal separator is a comma, "1.5" is
                                // read as 15 because the dot counts as a group separator, and text
                                // that fits neither pattern throws and stops the restore.
                                zIndex = int.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "StartPoint_X")
                            {
                                startPointX = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "StartPoint_Y")
                            {
                                startPointY = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "EndPoint_X")
                            {
                                endPointX = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "EndPoint_Y")
                            {
                                endPointY = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "FontSize")
                            {
                                fontSize = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "UpperElementText")
                            {
                                upperText = childNode.InnerText;
                            }
                            else if (childNode.Name == "LowerElementText")
                            {
                                lowerText = childNode.InnerText;
                            }

                        }
                        // The start point becomes the upper text position and the end point the
                        // lower one. No spatial reference is read from the XML; both points take
                        // the view model's current one.
                        MapPoint upperPosition = new MapPoint(startPointX, startPointY, _pThematicMapViewModel.GetSpatialReference());
                        MapPoint lowerPosition = new MapPoint(endPointX, endPointY, _pThematicMapViewModel.GetSpatialReference());
                        // AddHazardPlate only builds the plate object from the two positions, the
                        // font size and the texts. Adding it to the overlay and to the result list
                        // is the separate call that follows.
                        customHazardPlate = AddHazardPlate(upperPosition, lowerPosition, fontSize, upperText, lowerText);


                        AddHazardPlateToLayer(customHazardPlate, geometryType, groupKey, restoredGraphics, elementGraphicsOverlay);
                    }

                    #endregion

                    #region Symbol in Rectangle

                    else if (graphicNode.Name == "SymbolInRectangleSymbol")
                    {

                        // Tactical symbol in a rectangle: an icon, a center, a rotation, a screen
                        // size, a polygon for the plannable area, and a set of text fields that
                        // are passed through unchanged as strings.
                        string iconFileName = "";
                        string damageAccountId = "";
                        string damageAccountName = "";

                        string kurzbezeichnung = "";
                        string bemerkung = "";
                        string einsatzstaerke1 = "";
                        string einsatzstaerke2 = "";
                        string einsatzstaerke3 = "";

                        // Date and time values stay as the raw strings from the XML. Nothing here
                        // parses or checks their format.
                        string ausgerueckt_Datum = "";
                        string ausgerueckt_Zeit = "";
                        string einsatzstelle_Datum = "";
                        string einsatzstelle_Zeit = "";
                        string eingerueckt_Datum = "";
                        string eingerueckt_Zeit = "";

                        double rectWidthScreen = 0.0;
                        double rectHeightScreen = 0.0;
                        double angle = 0.0;

                        double centerX = 0.0;
                        double centerY = 0.0;

                        // Filled only from a PointList child. Without one, the polygon built from
                        // it below has no vertices.
                        List<MapPoint> mapPointsList = new List<MapPoint>();

                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Center_X")
                            {
                                centerX = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Center_Y")
                            {
                                centerY = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "IconFileName")
                            {
                                string iconFileNameTmp1 = childNode.InnerText;
                                // The path is built only when an IconFileName child exists;
                                // otherwise iconFileName stays empty. The stored name is
                                // concatenated onto the executable directory, and the result is
                                // then passed through GraphicsUtil.MappingIconFileName, whose
                                // return value replaces it.
                                iconFileName = pathToBinaryFile + iconFileNameTmp1;
                                iconFileName = GraphicsUtil.MappingIconFileName(iconFileName);

                            }
                            else if (childNode.Name == "Angle")
                            {
                                angle = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "DamageAccountId")
                            {
                                damageAccountId = childNode.InnerText;
                            }
                            else if (childNode.Name == "DamageAccountName")
                            {
                                damageAccountName = childNode.InnerText;
                            }
                            else if (childNode.Name == "RectWidthScreen")
                            {
                                rectWidthScreen = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "RectHeightScreen")
                            {
                                rectHeightScreen = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Kurzbezeichnung")
                            {
                                kurzbezeichnung = childNode.InnerText;
                            }
                            else if (childNode.Name == "Bemerkung")
                            {
                                bemerkung = childNode.InnerText;
                            }
                            else if (childNode.Name == "Einsatzstaerke_1")
                            {
                                einsatzstaerke1 = childNode.InnerText;
                            }
                            else if (childNode.Name == "Einsatzstaerke_2")
                            {
                                einsatzstaerke2 = childNode.InnerText;
                            }
                            else if (childNode.Name == "Einsatzstaerke_3")
                            {
                                einsatzstaerke3 = childNode.InnerText;
                            }
                            else if (childNode.Name == "AusgeruecktDate")
                            {
                                ausgerueckt_Datum = childNode.InnerText;
                            }
                            else if (childNode.Name == "AusgeruecktUhrzeit")
                            {
                                ausgerueckt_Zeit = childNode.InnerText;
                            }
                            else if (childNode.Name == "EinsatzstelleDate")
                            {
                                einsatzstelle_Datum = childNode.InnerText;
                            }
                            else if (childNode.Name == "EinsatzstelleUhrzeit")
                            {
                                einsatzstelle_Zeit = childNode.InnerText;
                            }
                            else if (childNode.Name == "EingeruecktDate")
                            {
                                eingerueckt_Datum = childNode.InnerText;
                            }
                            else if (childNode.Name == "EingeruecktUhrzeit")
                            {
                                eingerueckt_Zeit = childNode.InnerText;
                            }
                            else if (childNode.Name == "PointList")
                            {
                                // Each point element is read by position: its first child is X and
                                // its second is Y, whatever their names. For example,
                                // <P><X>10</X><Y>20</Y></P> gives MapPoint(10, 20). A point with
                                // fewer than two children makes Item return null, the InnerText
                                // access throws, and the restore ends.
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));
                                }
                            }
                        }

                        // The center comes from Center_X and Center_Y and defaults to (0, 0) when
                        // they are absent.
                        MapPoint centerPoint = new MapPoint(centerX, centerY, _pThematicMapViewModel.GetSpatialReference());
                        // Vertices keep their document order. This polygon is passed as the
                        // plannable area alongside the separate center point.
                        Polygon plannableArea = new Polygon(mapPointsList, _pThematicMapViewModel.GetSpatialReference());

                        // Awaited, so this symbol is fully added before the loop reads the next
                        // element.
                        await AddTacticalSymbolAsync(iconFileName, centerPoint, geometryType, groupKey,
                            zIndex, angle, rectWidthScreen, rectHeightScreen, plannableArea, damageAccountId,
                            damageAccountName, kurzbezeichnung, bemerkung, einsatzstaerke1, einsatzstaerke2,
                            einsatzstaerke3, ausgerueckt_Datum, ausgerueckt_Zeit, einsatzstelle_Datum,
                            einsatzstelle_Zeit, eingerueckt_Datum, eingerueckt_Zeit, true, restoredGraphics, elementGraphicsOverlay);

                    }

                    #endregion

                    #region TextInRectangleSymbol

                    else if (graphicNode.Name == "TextInRectangleSymbol")
                    {
                        // Text in a rectangle: the same center, angle, screen-size and PointList
                        // layout as the tactical symbol, with a text and a font size in place of
                        // the icon and the extra fields.
                        string text = "";
                        double fontSize = 0.0;
                        double rectWidthScreen = 0.0;
                        double rectHeightScreen = 0.0;
                        double angle = 0.0;

                        double centerX = 0.0;
                        double centerY = 0.0;

                        List<MapPoint> mapPointsList = new List<MapPoint>();

                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Center_X")
                            {
                                centerX = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Center_Y")
                            {
                                centerY = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Text")
                            {
                                text = childNode.InnerText;
                            }
                            else if (childNode.Name == "Angle")
                            {
                                angle = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "FontSize")
                            {
                                fontSize = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "RectWidthScreen")
                            {
                                rectWidthScreen = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "RectHeightScreen")
                            {
                                rectHeightScreen = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "PointList")
                            {
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));
                                }
                            }
                        }

                        MapPoint centerPoint = new MapPoint(centerX, centerY, _pThematicMapViewModel.GetSpatialReference());
                        Polygon plannableArea = new Polygon(mapPointsList, _pThematicMapViewModel.GetSpatialReference());

                        AddTextInRectangle(plannableArea, centerPoint, fontSize, angle, text, rectWidthScreen, rectHeightScreen, geometryType, groupKey, restoredGraphics, elementGraphicsOverlay);
                    }

                    #endregion

                    #region CircleInfoSymbol

                    else if (graphicNode.Name == "CircleInfoSymbol")
                    {
                        // Circle: a center, a radius and style values. Colors, styles, widths and
                        // marker sizes are kept as raw strings and passed on as read.
                        double radius = 0.0;

                        string color = "";
                        string style = "";
                        string outlineColor = "";
                        string outlineStyle = "";
                        string outlineWidth = "";

                        string centerMarkerColor = "";
                        string centerMarkerStyle = "";
                        string centerMarkerSize = "";

                        double centerX = 0.0;
                        double centerY = 0.0;

                        List<MapPoint> mapPointsList = new List<MapPoint>();

                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);

                            }
                            else if (childNode.Name == "CircleInfoCenter_X")
                            {
                                // The center and radius use their own element names
                                // (CircleInfoCenter_X and so on) rather than Center_X and
                                // Center_Y.
                                centerX = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "CircleInfoCenter_Y")
                            {
                                centerY = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "CircleInfoRadius")
                            {
                                radius = double.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Color")
                            {
                                color = childNode.InnerText;
                            }
                            else if (childNode.Name == "Style")
                            {
                                style = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineColor")
                            {
                                outlineColor = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineStyle")
                            {
                                outlineStyle = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineWidth")
                            {
                                outlineWidth = childNode.InnerText;
                            }
                            else if (childNode.Name == "CenterMarkerColor")
                            {
                                centerMarkerColor = childNode.InnerText;
                            }
                            else if (childNode.Name == "CenterMarkerStyle")
                            {
                                centerMarkerStyle = childNode.InnerText;
                            }
                            else if (childNode.Name == "CenterMarkerSize")
                            {
                                centerMarkerSize = childNode.InnerText;

                            }
                        }

                        MapPoint centerPoint = new MapPoint(centerX, centerY, _pThematicMapViewModel.GetSpatialReference());
                        // The circle polygon is generated from the radius and center by
                        // CreateCircleGeometry instead of being read from a point list. Both the
                        // polygon and the CircleInfo go to AddCircleToLayer.
                        CircleInfo circleInfo = new CircleInfo(radius, centerPoint);

                        // Create the circleGeometry
                        Polygon circleGeometry = CreateCircleGeometry(circleInfo);

                        // Add the CircleInfoSymbol to layer
                        AddCircleToLayer(circleGeometry, circleInfo, color, style, outlineColor, outlineStyle, outlineWidth,
                            centerMarkerColor, centerMarkerStyle, centerMarkerSize, geometryType, groupKey, zIndex, restoredGraphics, elementGraphicsOverlay);

                    }

                    #endregion

                    #region PropagationClubSymbol

                    else if (graphicNode.Name == "PropagationClubSymbol")
                    {
                        // Propagation club: this loop reads only the geometry type, group key and
                        // z-index. The club itself and its anchor are read from the same node by
                        // RestorePropagationClubFromXmlNode.
                        PropagationClub propagationClub = null;
                        MapPoint propagationClubAnchorPoint = null;
                        List<MapPoint> mapPointsList = new List<MapPoint>();
                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;

                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "PointList")
                            {
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));
                                }
                            }
                        }

                        // The whole node is passed on, so the club parser walks the same children
                        // again and picks out its own element names.
                        Tuple<MapPoint, PropagationClub> result = RestorePropagationClubFromXmlNode(graphicNode);

                        propagationClubAnchorPoint = result.Item1;
                        propagationClub = result.Item2;

                        // The club, its anchor and the group data go to the club view model
                        // together with the result list and the overlay.
                        _propagationClubVM.AddPropagationClub(propagationClubAnchorPoint, propagationClub,
                            geometryType, groupKey, restoredGraphics, elementGraphicsOverlay);
                    }

                    #endregion

                    #region PolylineSymbol

                    // Starts a new if chain rather than continuing the else-if chain. Because the
                    // names tested are distinct, a node still enters at most one branch, and a
                    // node handled above simply fails these remaining checks.
                    if (graphicNode.Name == "PolylineSymbol")
                    {
                        string color = "";
                        string style = "";
                        string width = "";
                        List<MapPoint> mapPointsList = new List<MapPoint>();
                        Graphic graphic = new Graphic();
                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);

                            }
                            else if (childNode.Name == "Color")
                            {
                                color = childNode.InnerText;
                            }
                            else if (childNode.Name == "Style")
                            {
                                style = childNode.InnerText;
                            }
                            else if (childNode.Name == "Width")
                            {
                                width = childNode.InnerText;
                            }
                            else if (childNode.Name == "PointList")
                            {
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));
                                }
                            }
                        }

                        // Create the Polyline
                        Polyline polyline = new Polyline(mapPointsList, _pThematicMapViewModel.GetSpatialReference());

                        // Polyline vertices keep their document order; the color, style and width
                        // go on as raw strings.
                        AddPolylineSymbol(polyline, color, style, width, geometryType, groupKey, zIndex, restoredGraphics, elementGraphicsOverlay);

                    }

                    #endregion

                    #region PolygonSymbol
                    // Polygon: fill color and style, plus outline color, style and width, all as
                    // raw strings, and a vertex list. Both the polygon and the vertex list it was
                    // built from are passed on.
                    if (graphicNode.Name == "PolygonSymbol")
                    {
                        string color = "";
                        string outlineColor = "";
                        string style = "";
                        string outlineStyle = "";
                        string outlineWidth = "";
                        List<MapPoint> mapPointsList = new List<MapPoint>();
                        Graphic graphic = new Graphic();
                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);
                            }
                            else if (childNode.Name == "Color")
                            {
                                color = childNode.InnerText;
                            }
                            else if (childNode.Name == "Style")
                            {
                                style = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineColor")
                            {
                                outlineColor = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineStyle")
                            {
                                outlineStyle = childNode.InnerText;

                            }
                            else if (childNode.Name == "OutlineWidth")
                            {
                                outlineWidth = childNode.InnerText;
                            }
                            else if (childNode.Name == "PointList")
                            {
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));

                                }
                            }
                            else if (childNode.Name == "GraphicsOverlayId")
                            {
                                string id = childNode.InnerText;
                            }
                        }
                        // Create the Polygon
                        Polygon polygon = new Polygon(mapPointsList, _pThematicMapViewModel.GetSpatialReference());

                        AddPolygonSymbol(polygon, color, style, outlineColor, outlineStyle, outlineWidth, geometryType, groupKey, zIndex, restoredGraphics, elementGraphicsOverlay, mapPointsList);
                    }

                    #endregion

                    #region GroupingBoxSymbol
                    // Grouping box: parsed like a polygon, then registered under its group key so
                    // that the group queries can find its outline graphic.
                    if (graphicNode.Name == "GroupingBoxSymbol")
                    {
                        string color = "";
                        string outlineColor = "";
                        string style = "";
                        string outlineStyle = "";
                        string outlineWidth = "";
                        List<MapPoint> mapPointsList = new List<MapPoint>();

                        foreach (XmlNode childNode in graphicNode.ChildNodes)
                        {
                            if (childNode.Name == "GeometryType")
                            {
                                geometryType = childNode.InnerText;
                            }
                            else if (childNode.Name == "GroupKey")
                            {
                                groupKey = childNode.InnerText;
                            }
                            else if (childNode.Name == "ZIndex")
                            {
                                zIndex = int.Parse(childNode.InnerText);

                            }
                            else if (childNode.Name == "Color")
                            {
                                color = childNode.InnerText;
                            }
                            else if (childNode.Name == "Style")
                            {
                                style = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineColor")
                            {
                                outlineColor = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineStyle")
                            {
                                outlineStyle = childNode.InnerText;
                            }
                            else if (childNode.Name == "OutlineWidth")
                            {
                                outlineWidth = childNode.InnerText;
                            }
                            else if (childNode.Name == "PointList")
                            {
                                foreach (XmlNode pointNode in childNode.ChildNodes)
                                {
                                    pointX = double.Parse(pointNode.ChildNodes.Item(0).InnerText);
                                    pointY = double.Parse(pointNode.ChildNodes.Item(1).InnerText);

                                    mapPointsList.Add(new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()));

                                }
                            }
                        }

                        // Create the Polygon
                        Polygon polygon = new Polygon(mapPointsList, _pThematicMapViewModel.GetSpatialReference());

                        OutlineGraphic groupingBox = AddGroupingBoxSymbol(polygon, color, style, outlineColor, outlineStyle, outlineWidth, geometryType, groupKey, zIndex, restoredGraphics, elementGraphicsOverlay);

                        // The box returned by AddGroupingBoxSymbol is marked transparent after it
                        // has been created.
                        groupingBox.IsTransparent = true;
                        // Dictionary.Add throws ArgumentException when the key is already present.
                        // A document with two grouping boxes sharing a group key therefore stops
                        // restoring at the second one.
                        _groupKeyToGroupingBoxGraphicDict.Add(groupKey, groupingBox);
                    }

                    #endregion

                    #region GroupingBoxHierarchy

                    // This element describes parent-to-subgroup key links rather than a graphic,
                    // and only fills _groupingBoxHierarchyDict.
                    if (graphicNode.Name == "GroupingBoxHierarchy")
                    {
                        // Restore the Group Hierarchy
                        RestoreGroupingBoxHierarchy(graphicNode);
                    }

                    #endregion

                    //
                    // Determine the max/min ZIndex
                    //
                    if (zIndex > _lastMaxZIndex)
                    {
                        // Example: elements with ZIndex 3, 7 and 5 raise _lastMaxZIndex to 7,
                        // while any element without ZIndex counts as 0 and can lower
                        // _lastMinZIndex to 0. This method only widens the bounds and never resets
                        // them.
                        _lastMaxZIndex = zIndex;
                    }
                    if (zIndex < _lastMinZIndex)
                    {
                        _lastMinZIndex = zIndex;
                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception text goes to the log. Nothing is shown to the user, and the
                // partial list is returned below.
                _logger.Error("CreateGraphicObjectsFromXmlDocument: error: " + ex.ToString());
            }


            #endregion


            return restoredGraphics;
        }

        #endregion

        #region XML - Restore PropagationClubElement from XML Node

        /// <summary>
        /// Reads a propagation club from its XML node and returns the anchor point, taken from
        /// StartPoint_X and StartPoint_Y and defaulting to (0, 0), paired with the club. If parsing
        /// fails, an error message is shown and the club is returned with whatever properties and
        /// parts were set before the failure, so a parse error does not propagate to the caller.
        /// </summary>
        private Tuple<MapPoint, PropagationClub> RestorePropagationClubFromXmlNode(XmlNode xmlNode)
        {
            double angleBegin, angleEnd, innerRadius;
            double pointX = 0.0;
            double pointY = 0.0;
            bool completeCircle, isEnabled;
            System.Windows.Media.Color elementColor;

            // Created before the try so that it exists and can be returned even when parsing fails
            // part way.
            PropagationClub propagationClub = new PropagationClub(_pThematicMapViewModel, this, _propagationClubVM);
            try
            {
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    if (childNode.Name == "AngleDirection")
                    {
                        propagationClub.AngleDirection = double.Parse(childNode.InnerText);
                    }
                    else if (childNode.Name == "CompleteCircle")
                    {
                        // bool.Parse accepts "True" or "false" in any letter case, with
                        // surrounding whitespace; other text such as "1" throws.
                        propagationClub.CompleteCircle = bool.Parse(childNode.InnerText);
                    }
                    else if (childNode.Name == "LinkToWind")
                    {
                        propagationClub.LinkToWind = bool.Parse(childNode.InnerText);
                    }
                    else if (childNode.Name == "StartPoint_X")
                    {
                        pointX = double.Parse(childNode.InnerText);
                    }

                    else if (childNode.Name == "StartPoint_Y")
                    {
                        pointY = double.Parse(childNode.InnerText);
                    }
                    else if (childNode.Name == "PropagationClubElementList")
                    {
                        // Each club element is read by position: children 0 to 5 fill, in this
                        // order, angleBegin, completeCircle, innerRadius, elementColor, isEnabled
                        // and angleEnd. A child with fewer than six children throws at the first
                        // missing index.
                        foreach (XmlNode clubNode in childNode.ChildNodes)
                        {
                            angleBegin = double.Parse(clubNode.ChildNodes.Item(0).InnerText);
                            completeCircle = bool.Parse(clubNode.ChildNodes.Item(1).InnerText);
                            innerRadius = double.Parse(clubNode.ChildNodes.Item(2).InnerText);
                            // ColorConverter accepts WPF color text such as "#FF0000FF" or a named
                            // color such as "Red". The boxed result is cast to Color.
                            elementColor = (Color)ColorConverter.ConvertFromString(clubNode.ChildNodes.Item(3).InnerText);
                            isEnabled = bool.Parse(clubNode.ChildNodes.Item(4).InnerText);
                            angleEnd = double.Parse(clubNode.ChildNodes.Item(5).InnerText);

                            PropagationClubElement clubElement = new PropagationClubElement(_pThematicMapViewModel, this, _propagationClubVM);
                            clubElement.AngleAperture = angleBegin;
                            clubElement.CompleteCircle = completeCircle;
                            clubElement.Distance = innerRadius;
                            clubElement.ElementColor = elementColor;
                            clubElement.Enabled = isEnabled;
                            clubElement.InnerRadius = angleEnd;

                            // Parts are added in document order.
                            propagationClub.Parts.Add(clubElement);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Here the exception is shown to the user rather than logged, and the partly built
                // club is still returned below.
                ErrorMessage.Instance.Show("Bei der Wiederherstellung einer Ausbreitungskeule trat ein Fehler auf.", "Ausbreitungskeule", exception, null);
            }

            // The anchor coordinates may appear anywhere among the children. If they are missing,
            // the anchor is (0, 0) in the current spatial reference.
            return new Tuple<MapPoint, PropagationClub>(
                new MapPoint(pointX, pointY, _pThematicMapViewModel.GetSpatialReference()), propagationClub);
        }

        #endregion

        #region XML - Restore the GroupingBox Hierarchy from XML Node

        /// <summary>
        /// Fills _groupingBoxHierarchyDict from a GroupingBoxHierarchy node. Each entry is read by
        /// position: its first child holds the parent group key, and its second child lists the sub
        /// group keys. For example, an entry with key "A" and subgroups "B" and "C" stores A → [B,
        /// C]. A repeated parent key makes Add throw, and that exception ends the restore in the
        /// caller's try.
        /// </summary>
        private void RestoreGroupingBoxHierarchy(XmlNode groupingBoxHierarchyNode)
        {
            foreach (XmlNode hierarchyNodeList in groupingBoxHierarchyNode.ChildNodes)
            {
                //GroupKey
                string groupingBoxHierarchyGroupKey = hierarchyNodeList.ChildNodes.Item(0).InnerText;

                //SubGroupKey-List
                XmlNodeList subGroupKeyNodeList = hierarchyNodeList.ChildNodes.Item(1).ChildNodes;
                // Create List SubGroupKeys
                List<string> subGroupKeys = new List<string>();
                // Sub group keys keep their document order and are not de-duplicated.
                foreach (var subGroupKeyNode in subGroupKeyNodeList)
                {
                    string subGroupKeyName = ((XmlNode)subGroupKeyNode).InnerText;
                    subGroupKeys.Add(subGroupKeyName);
                }

                _groupingBoxHierarchyDict.Add(groupingBoxHierarchyGroupKey, subGroupKeys);
            }
        }

        #endregion

        #region Group Hierarchy

        /// <summary>
        ///     Method to get the <see cref="Graphic"/>s by the groupKey.
        /// </summary>
        /// <param name="groupKey"></param>
        /// <returns></returns>
        List<Graphic> GetGraphicsByGroupKey(string groupKey)
        {
            // Returns a new list, so the caller can change it without touching
            // _groupIdToGraphicListDict. Null graphics are dropped and repeated ones kept once. A
            // null key or a key with no entry gives an empty list.
            List<Graphic> graphics = new List<Graphic>();

            if (groupKey != null && _groupIdToGraphicListDict.ContainsKey(groupKey))
            {
                List<Graphic> groupIdGraphicList = new List<Graphic>();
                if (_groupIdToGraphicListDict.TryGetValue(groupKey, out groupIdGraphicList) && groupIdGraphicList.Count > 0)
                {
                    for (int i = 0; i < groupIdGraphicList.Count; i++)
                    {
                        // Entries are copied in stored order, so the result follows the order in
                        // which graphics were registered for the key.
                        Graphic graphic = groupIdGraphicList.ElementAt(i);
                        if (graphic != null && (!graphics.Contains(graphic)))
                        {
                            graphics.Add(graphic);
                        }
                    }
                }
            }

            return graphics;
        }


        /// <summary>
        ///     Method to get all the <see cref="Graphic"/>s in the <see cref="GroupingBoxSymbol"/>
        /// by the given outline-<see cref="Graphic"/> (this defines the groupingBox-Symbol) 
        /// and all his children.
        /// </summary>
        List<Graphic> GetAllGraphicsByGroupKey(string groupKey)
        {
            // Walks the hierarchy below groupKey depth first, skipping duplicates. For each sub
            // group it adds that sub group's box, then the sub group's own graphics, then
            // everything beneath it. The graphics and box of groupKey itself are not included.
            // Example: with A → [B] and B → [C], the call for A yields box B, the graphics of B,
            // box C, then the graphics of C. A hierarchy that loops back to a key recurses until
            // the stack overflows.
            List<Graphic> graphics = new List<Graphic>();

            if (groupKey != null && _groupingBoxHierarchyDict.ContainsKey(groupKey))
            {
                List<string> subGroupKeyList = new List<string>();
                if (_groupingBoxHierarchyDict.TryGetValue(groupKey, out subGroupKeyList) && subGroupKeyList.Count > 0)
                {
                    foreach (string subGroupKey in subGroupKeyList)
                    {
                        // Null entries in a sub group list are skipped.
                        if (subGroupKey != null)
                        {
                            if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(subGroupKey))
                            {
                                OutlineGraphic groupingBoxGraphic = null;

                                if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(subGroupKey, out groupingBoxGraphic) && groupingBoxGraphic != null)
                                {
                                    if (!graphics.Contains(groupingBoxGraphic))
                                    {
                                        graphics.Add(groupingBoxGraphic);
                                    }
                                }
                            }
                            // A sub group without graphics or without a box still recurses below,
                            // so deeper levels are reached through it.
                            List<Graphic> graphicList = GetGraphicsByGroupKey(subGroupKey);

                            if (graphicList.Count > 0)
                            {
                                foreach (Graphic graphic in graphicList)
                                {
                                    if (!graphics.Contains(graphic))
                                    {
                                        graphics.Add(graphic);
                                    }
                                }
                            }

                            List<Graphic> graphicListFromChildren = GetAllGraphicsByGroupKey(subGroupKey);

                            if (graphicListFromChildren.Count > 0)
                            {
                                foreach (Graphic graphic in graphicListFromChildren)
                                {
                                    if (!graphics.Contains(graphic))
                                    {
                                        graphics.Add(graphic);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return graphics;
        }



        /// <summary>
        ///     Search the whole graphics of <see cref="GroupingBoxSymbol"/> with the given <see cref="Graphic"/>.
        /// </summary>
        /// <param name="hOutline"> The <see cref="Graphic"/> (outline-<see cref="OutlineGraphic"/>)  
        ///     from the <see cref="GroupingBoxSymbol"/>.
        /// </param>
        /// <returns>Return the whole collected <see cref="Graphic"/>.</returns>
        List<Graphic> GetGraphicsInGroupingBox(Graphic hOutline, bool includeBoxGraphic)
        {
            // Collects the group named by the outline's GroupKey attribute: first the group's own
            // graphics, then the contents of all its sub groups, and last its own box when
            // includeBoxGraphic is true. A null outline or a null GroupKey value gives an empty
            // list, and no graphic appears twice.
            List<Graphic> graphics = new List<Graphic>();

            // Search and list all "child" graphics with same GroupKey
            if (hOutline != null && hOutline.Attributes["GroupKey"] != null)
            {
                string groupkey = hOutline.Attributes["GroupKey"].ToString();

                // Graphics
                List<Graphic> graphicList = GetGraphicsByGroupKey(groupkey);
                if (graphicList.Count > 0)
                {
                    foreach (Graphic graphic in graphicList)
                    {
                        if (!graphics.Contains(graphic))
                        {
                            graphics.Add(graphic);
                        }
                    }
                }

                // Sub-Graphics (from sub groups)
                List<Graphic> graphicListFromChildren = GetAllGraphicsByGroupKey(groupkey);
                if (graphicListFromChildren.Count > 0)
                {
                    foreach (Graphic graphic in graphicListFromChildren)
                    {
                        if (!graphics.Contains(graphic))
                        {
                            graphics.Add(graphic);
                        }
                    }
                }
                // Outline-Graphic
                if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(groupkey) & includeBoxGraphic)
                {
                    OutlineGraphic groupingBoxGraphic = null;
                    if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(groupkey, out groupingBoxGraphic) && !graphics.Contains(groupingBoxGraphic))
                    {
                        graphics.Add(groupingBoxGraphic);
                    }
                }
            }

            return graphics;
        }

        #endregion

        #region Moving

        /// <summary>
        /// Moves the list of graphics in their positions.
        /// The positions are given by the difference in both axes and will be added from the points of the graphics.
        /// </summary>
        /// <param name = "graphics">The list of graphics, 
        /// that will be shifted in their position.
        /// </param>
        /// <param name = "diffX">The offset in the X-axis.</param>
        /// <param name = "diffY">The offset in the Y-axis.</param>
        void MovingGraphics(List<Graphic> graphics, double diffX, double diffY)
        {
            // Each graphic is shifted by MovingGraphic and then deselected. A graphic listed twice
            // would be shifted twice, so callers pass de-duplicated lists such as those built
            // above.
            foreach (Graphic graphic in graphics)
            {
                MovingGraphic(graphic, diffX, diffY);
                // Checked first so that the setter runs only for graphics that are currently
                // selected.
                if (graphic.IsSelected)
                {
                    graphic.IsSelected = false;
                }
            }
        }

        #endregion

        #region Special Editor Tasks - GetCoordinateByClick

        /// <summary>
        /// Lets the user pick map points repeatedly, up to 999 times. Each pick places a 32x32 pin
        /// image at the clicked point, stores the point on the main view model and shows the
        /// coordinate; after the last pick the editor is cancelled. As an async void method it
        /// returns to its caller at the first await. Exceptions are caught here, including one from
        /// an editor request that ends, and such an exception also skips CancelEditor.
        /// </summary>
        internal async void GetCoordinateByClick()
        {
            try
            {
                GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetCoordinateByClickOverlay();

                Esri.ArcGISRuntime.Geometry.Geometry myGeometry = null;
                // Counts the remaining picks; each pass decrements it once.
                int loopCount = 999;
                while (loopCount > 0)
                {
                    Esri.ArcGISRuntime.Layers.Graphic coordinateGraphic = new Esri.ArcGISRuntime.Layers.Graphic();

                    // Waits for the next click; the loop continues only after the user has picked
                    // a point.
                    myGeometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsMapPoint();

                    // The YOffset is half the image height, so the 32x32 image is shifted by 16 on
                    // the Y axis relative to the picked point.
                    PictureMarkerSymbol coordinateSymbol = new Esri.ArcGISRuntime.Symbology.PictureMarkerSymbol()
                    {
                        Width = 32,
                        Height = 32,
                        XOffset = 0,
                        YOffset = 16
                    };

                    // The pin image is loaded from the application's resources on every pass,
                    // before the graphic is created.
                    await coordinateSymbol.SetSourceAsync(new Uri("pack://application:,,,/Resources/Images/BlueStickpin.png"));
                    coordinateGraphic = new Esri.ArcGISRuntime.Layers.Graphic(myGeometry, coordinateSymbol);
                    // Cleared first so that the overlay holds just the most recent pin.
                    graphicsOverlay.Graphics.Clear();
                    graphicsOverlay.Graphics.Add(coordinateGraphic);

                    // The cast requires the editor to return a MapPoint; the stored position is
                    // then displayed by ShowCoordinateByMouseClick.
                    _mainViewModel.PositionAtMouseClick = (MapPoint)myGeometry;
                    ShowCoordinateByMouseClick();


                    // Set after every pick, not only once, so each click raises the flag again.
                    IsChangeForViewerAvailable = true;
                    _logger.Debug("GetCoordinateByClick");
                    loopCount--;
                }
                // Reached only after all 999 picks have completed without an exception.
                CancelEditor();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }

}
