/*
 * Serializes the map's graphics into an XML document and hands graphics loaded from XML back to
 * the map. AddGraphicObjectsToXmlDocument walks the view model's graphic collection once. For each
 * graphic it picks a branch from the custom GeometryType attribute first and the runtime geometry
 * type second. It appends one element per composite object or plain shape under a new Graphics
 * node in the first Map element, then the grouping box hierarchy from _groupingBoxHierarchyDict. A
 * composite object is several graphics sharing one object attribute and one guid attribute, so
 * per-kind dictionaries keyed by guid write each object once. RestoreGraphicObjectsFromXmlDocument
 * goes the other way: it awaits graphics built from a document and adds them to the element
 * overlay and to the collection list that the save method reads.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using JalreRia.ViewModels;
using JalreRia.Data;
using System.Xml;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using JalreRia.Helpers;
using Esri.ArcGISRuntime.Layers;
using TCAMShared.Data;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Dynamic;
using System.Threading.Tasks;

namespace JalreRia.Models
{    
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The document must already hold a Map element. GetElementsByTagName returns an empty list
        /// otherwise, the [0] index yields null, and AppendChild on it throws. Numbers are written
        /// with ToString(), which uses the current culture, so the decimal separator in the file
        /// follows the machine's regional settings.
        /// </summary>
        internal void AddGraphicObjectsToXmlDocument(XmlDocument xmlDocument)
        {
            // This is the same collection that RestoreGraphicObjectsFromXmlDocument extends, so
            // restored graphics are written again on the next save.
            GraphicCollection graphicCollectionList = _pThematicMapViewModel.GetGraphicCollectionList();
            XmlNode currentMapNode = xmlDocument.GetElementsByTagName("Map")[0];
            // All graphic elements and the hierarchy go under this one node, which AppendChild
            // places after any children Map already has.
            XmlNode graphicsNode = xmlDocument.CreateElement("Graphics");
            currentMapNode.AppendChild(graphicsNode);

            // These dictionaries are only seen-sets: the key is the guid shared by all graphics of
            // one composite object, and the stored value is never read here. Example: a hazard
            // plate drawn as three graphics with the same HazardPlateGuid yields one
            // HazardPlateSymbol element, because the second and third graphics find the key and
            // are skipped.
            Dictionary<string, PropagationClub> propagationClubDictionary = new Dictionary<string, PropagationClub>();
            Dictionary<string, HazardPlate> hazardPlateDictionary = new Dictionary<string, HazardPlate>();
            Dictionary<string, TextInRectangle> textInRectangleDictionary = new Dictionary<string, TextInRectangle>();
            Dictionary<string, JalreRia.Data.CircleInfo> circleInfoDictionary = new Dictionary<string, JalreRia.Data.CircleInfo>();
            Dictionary<string, SymbolInRectangle> symbolInRectangleDictionary = new Dictionary<string, SymbolInRectangle>();


            // The application's base directory; its length is cut off the front of icon paths
            // below, so the file holds paths relative to it.
            string pathToExe = AppDomain.CurrentDomain.BaseDirectory;
            _logger.Debug("GraphicModel.AddGraphicObjectsToXmlDocument.PathToExe: " + pathToExe);

            foreach (Graphic graphic in graphicCollectionList)
            {
                // Read for every graphic, so each graphic in the collection needs a Geometry. Only
                // the plain Polygon and Polyline branches use it, after every named kind has been
                // tried.
                GeometryType graphicGeometryType = graphic.Geometry.GeometryType;
                // The custom kind tag. When it matches none of the named kinds, the graphic is
                // handled by its runtime geometry type instead.
                string geometryType = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GeometryType");

                // The enum member name is compared as a case-sensitive string, so the attribute
                // must hold the exact name. Named kinds are tested before the runtime type because
                // their member graphics, such as the outline rectangles, are themselves polygons
                // and would otherwise fall into the plain shape branches.
                if ( geometryType == GeometryTypeEnum.HazardPlateGeometry.ToString() )
                {
                    HazardPlate hazardPlate;
                    string guidString;
                    // Both attributes must be set; a graphic with only one of them writes nothing.
                    if (graphic.Attributes["HazardPlateGuid"] != null && graphic.Attributes["HazardPlate"] != null)
                    {
                        guidString = graphic.Attributes["HazardPlateGuid"].ToString();
                        // The guid is recorded before the null check on the object. A null
                        // HazardPlate therefore still marks its guid as done, and later graphics
                        // with that guid are skipped too.
                        if (!hazardPlateDictionary.ContainsKey(guidString))
                        {
                            // The attribute value is cast directly, so an object of another type
                            // under this key throws InvalidCastException.
                            hazardPlate = (HazardPlate )graphic.Attributes["HazardPlate"];
                            hazardPlateDictionary.Add(guidString, hazardPlate);
                            if (hazardPlate != null)
                            {
                                MapPoint startPoint = hazardPlate.StartPoint;
                                MapPoint endPoint = hazardPlate.EndPoint;
                                double fontSize = hazardPlate.FontSize;
                                // UpperElement and LowerElement are read without a check, so both
                                // must be set on a plate being saved.
                                string upperElementText = hazardPlate.UpperElement.NumberText;
                                string lowerElementText = hazardPlate.LowerElement.NumberText;

                                // Every element this method writes starts with the same
                                // GeometryType, GroupKey and ZIndex children, followed by the
                                // fields of its kind.
                                XmlNode hazardPlateSymbolNode = xmlDocument.CreateElement("HazardPlateSymbol");
                                graphicsNode.AppendChild(hazardPlateSymbolNode);

                                string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                                // GroupKey and ZIndex come from whichever member graphic of the
                                // object is met first in the collection.
                                string zIndex = graphic.ZIndex.ToString();

                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "GeometryType", geometryType);
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "GroupKey", groupKey);
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "ZIndex", zIndex);
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "FontSize", fontSize.ToString());
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "UpperElementText", upperElementText);
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "LowerElementText", lowerElementText);
                                // Start and end points are written as raw map coordinates; their
                                // spatial reference is not stored.
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "StartPoint_X", startPoint.X.ToString());
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "StartPoint_Y", startPoint.Y.ToString());
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "EndPoint_X", endPoint.X.ToString());
                                AddXmlTextNode(xmlDocument, hazardPlateSymbolNode, "EndPoint_Y", endPoint.Y.ToString());
                            }
                        }
                    }
                }

                else if (geometryType == GeometryTypeEnum.SymbolInRectangleGeometry.ToString())
                {
                    if (graphic.Attributes["SymbolInRectangle"] != null && graphic.Attributes["SymbolInRectangleGuid"] != null)
                    {
                        // Same rule as the hazard plate: both attributes are required, and the
                        // guid is recorded once even when the object is null.
                        string guidString = graphic.Attributes["SymbolInRectangleGuid"].ToString();

                        if (!symbolInRectangleDictionary.ContainsKey(guidString))
                        {
                            SymbolInRectangle symbolInRectangle = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
                            symbolInRectangleDictionary.Add(guidString, symbolInRectangle);
                            if (symbolInRectangle != null)
                            {
                                // The icon graphic supplies the center, icon file name and angle.
                                // The outline rectangle supplies the corner points and the fields
                                // typed in the UI.
                                Graphic iconGraphic = symbolInRectangle.PictureGraphic;
                                OutlineGraphic rectGraphic = symbolInRectangle.RectGraphic;
                                double rectWidthScreen = symbolInRectangle.RectWidthScreen;
                                double rectHeightScreen = symbolInRectangle.RectHeightScreen;

                                XmlNode symbolInRectangleSymbolNode = xmlDocument.CreateElement("SymbolInRectangleSymbol");
                                graphicsNode.AppendChild(symbolInRectangleSymbolNode);

                                string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                                string zIndex = graphic.ZIndex.ToString();
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "GeometryType", geometryType);
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "GroupKey", groupKey);
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "ZIndex", zIndex);

                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "RectWidthScreen", rectWidthScreen.ToString());
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "RectHeightScreen", rectHeightScreen.ToString());

                                // The IconFileName attribute must hold a value, since ToString is
                                // called on it directly.
                                string iconFileName = ((IDictionary<string, object>)iconGraphic.Attributes)["IconFileName"].ToString();
                                // Removes the base directory's length from the front to store a
                                // relative path. Example: base C:\App\ (7 characters) and icon
                                // C:\App\Icons\fire.png (21 characters) give Substring(7, 14) =
                                // Icons\fire.png. The path must be at least as long as the base,
                                // or Substring throws; the cut characters are counted, not
                                // compared.
                                string iconFileNameShort = iconFileName.Substring(pathToExe.Length, iconFileName.Length - pathToExe.Length);

                                // The icon geometry must be a MapPoint, because a failed as cast
                                // leaves center null and the Center_X line reads from it. The
                                // symbol must be a PictureMarkerSymbol, or the direct cast throws.
                                MapPoint center = iconGraphic.Geometry as MapPoint;
                                PictureMarkerSymbol pictureMarkerSymbol = (PictureMarkerSymbol)iconGraphic.Symbol;

                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Center_X", center.X.ToString());
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Center_Y", center.Y.ToString());

                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "IconFileName", iconFileNameShort);

                                // Only the picture symbol's rotation is stored; its size and image
                                // are not written.
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Angle", pictureMarkerSymbol.Angle.ToString());

                                // DamageAccount data supplied by graphic.
                                string damageAccountId = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.DamageAccountTextGraphic, "DamageAccountId");
                                // The account id and name are read from DamageAccountTextGraphic,
                                // while the fields below come from the rectangle graphic.
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "DamageAccountId", damageAccountId);

                                string damageAccountName = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.DamageAccountTextGraphic, "DamageAccountName");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "DamageAccountName", damageAccountName);

                                // DamageAccount data supplied by UI.
                                string kurzbezeichnung = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "Kurzbezeichnung");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Kurzbezeichnung", kurzbezeichnung);

                                string bemerkung = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "Bemerkung");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Bemerkung", bemerkung);

                                string einsatzstaerke_1 = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "Einsatzstaerke_1");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Einsatzstaerke_1", einsatzstaerke_1);

                                string einsatzstaerke_2 = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "Einsatzstaerke_2");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Einsatzstaerke_2", einsatzstaerke_2);

                                string einsatzstaerke_3 = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "Einsatzstaerke_3");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "Einsatzstaerke_3", einsatzstaerke_3);

                                // Dates and times are copied as separate strings exactly as they
                                // are held in the attributes; nothing is parsed or reformatted
                                // here.
                                string ausgeruecktDate = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "AusgeruecktDate");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "AusgeruecktDate", ausgeruecktDate);

                                string ausgeruecktUhrzeit = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "AusgeruecktUhrzeit");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "AusgeruecktUhrzeit", ausgeruecktUhrzeit);

                                string einsatzstelleDate = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "EinsatzstelleDate");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "EinsatzstelleDate", einsatzstelleDate);

                                string einsatzstelleUhrzeit = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "EinsatzstelleUhrzeit");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "EinsatzstelleUhrzeit", einsatzstelleUhrzeit);

                                string eingeruecktDate = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "EingeruecktDate");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "EingeruecktDate", eingeruecktDate);

                                string eingeruecktUhrzeit = GraphicsUtil.GetGraphicAttributeNullSafe(symbolInRectangle.RectGraphic, "EingeruecktUhrzeit");
                                AddXmlTextNode(xmlDocument, symbolInRectangleSymbolNode, "EingeruecktUhrzeit", eingeruecktUhrzeit);

                                // The rectangle's geometry must be a polygon with at least one
                                // part. Only the first part's points are written, so any further
                                // rings are not kept.
                                IEnumerable<MapPoint> mapPoints = (rectGraphic.Geometry as Esri.ArcGISRuntime.Geometry.Polygon).Parts[0].GetPoints();

                                // Points are written in ring order, one Point element each with X
                                // and Y children, so the ring can be rebuilt in the same sequence.
                                XmlNode pointListNode = xmlDocument.CreateElement("PointList");
                                symbolInRectangleSymbolNode.AppendChild(pointListNode);

                                foreach (MapPoint mapPoint in mapPoints)
                                {
                                    XmlNode pointNode = xmlDocument.CreateElement("Point");
                                    pointListNode.AppendChild(pointNode);
                                    AddXmlTextNode(xmlDocument, pointNode, "X", mapPoint.X.ToString());
                                    AddXmlTextNode(xmlDocument, pointNode, "Y", mapPoint.Y.ToString());
                                }
                            }
                        }
                    }
                }

                else if (geometryType == GeometryTypeEnum.TextInRectangleGeometry.ToString())
                {
                    if (graphic.Attributes["TextInRectangle"] != null && graphic.Attributes["TextInRectangleGuid"] != null)
                    {
                        // The TextInRectangle object and its guid follow the same once-per-guid
                        // rule as the kinds above.
                        string guidString = graphic.Attributes["TextInRectangleGuid"].ToString();

                        if (!textInRectangleDictionary.ContainsKey(guidString))
                        {
                            TextInRectangle textInRectangle = (TextInRectangle)graphic.Attributes["TextInRectangle"];
                            textInRectangleDictionary.Add(guidString, textInRectangle);
                            if (textInRectangle != null)
                            {
                                OutlineGraphic rectGraphic = textInRectangle.RectGraphic;
                                double fontSize = textInRectangle.FontSize;
                                Graphic textGraphic = textInRectangle.TextGraphic;
                                // The text graphic's symbol must be a TextSymbol; the direct cast
                                // throws otherwise.
                                TextSymbol textSymbol = (TextSymbol)textGraphic.Symbol;
                                double rectWidthScreen = textInRectangle.RectWidthScreen;
                                double rectHeightScreen = textInRectangle.RectHeightScreen;

                                XmlNode textInRectangleSymbolNode = xmlDocument.CreateElement("TextInRectangleSymbol");
                                graphicsNode.AppendChild(textInRectangleSymbolNode);

                                string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                                string zIndex = graphic.ZIndex.ToString();
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "GeometryType", geometryType);
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "GroupKey", groupKey);
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "ZIndex", zIndex);

                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "RectWidthScreen", rectWidthScreen.ToString());
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "RectHeightScreen", rectHeightScreen.ToString());

                                // The text graphic's geometry must be a MapPoint, for the same
                                // reason as the icon center above.
                                MapPoint center = textGraphic.Geometry as MapPoint;

                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "Center_X", center.X.ToString());
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "Center_Y", center.Y.ToString());

                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "Text", textSymbol.Text);

                                // The stored font size is taken from the TextSymbol's font.
                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "FontSize", textSymbol.Font.FontSize.ToString());

                                AddXmlTextNode(xmlDocument, textInRectangleSymbolNode, "Angle", textSymbol.Angle.ToString());

                                IEnumerable<MapPoint> mapPoints = (rectGraphic.Geometry as Esri.ArcGISRuntime.Geometry.Polygon).Parts[0].GetPoints();

                                XmlNode pointListNode = xmlDocument.CreateElement("PointList");
                                textInRectangleSymbolNode.AppendChild(pointListNode);

                                foreach (MapPoint mapPoint in mapPoints)
                                {
                                    XmlNode pointNode = xmlDocument.CreateElement("Point");
                                    pointListNode.AppendChild(pointNode);
                                    AddXmlTextNode(xmlDocument, pointNode, "X", mapPoint.X.ToString());
                                    AddXmlTextNode(xmlDocument, pointNode, "Y", mapPoint.Y.ToString());
                                }
                            }
                        }
                    }
                }

                else if (geometryType == GeometryTypeEnum.CircleInfoGeometry.ToString())
                {
                    if (graphic.Attributes["CircleInfo"] != null && graphic.Attributes["CircleInfoGuid"] != null)
                    {
                        // CircleInfo objects are also written once per CircleInfoGuid, even when
                        // several graphics carry them.
                        string guidString = graphic.Attributes["CircleInfoGuid"].ToString();

                        if (!circleInfoDictionary.ContainsKey(guidString))
                        {
                                Data.CircleInfo circleInfo = (Data.CircleInfo)graphic.Attributes["CircleInfo"];
                                circleInfoDictionary.Add(guidString, circleInfo);
                                if (circleInfo != null)
                                {
                                    XmlNode circleInfoSymbolNode = xmlDocument.CreateElement("CircleInfoSymbol");
                                    graphicsNode.AppendChild(circleInfoSymbolNode);

                                    string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                                    string zIndex = graphic.ZIndex.ToString();
                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "GeometryType", geometryType);
                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "GroupKey", groupKey);
                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "ZIndex", zIndex);

                                    // Radius and center come from the CircleInfo object. The drawn
                                    // circle polygon is not written, only its symbol.
                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CircleInfoRadius", circleInfo.Radius.ToString());

                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CircleInfoCenter_X", circleInfo.Center.X.ToString());
                                    AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CircleInfoCenter_Y", circleInfo.Center.Y.ToString());

                                    Graphic circleGraphic = circleInfo.CircleGraphic;
                                    // The style groups are optional. When the circle or center
                                    // graphic, or its symbol, is missing, those elements are left
                                    // out, so Color, Style, Outline* and CenterMarker* may be
                                    // absent from a CircleInfoSymbol.
                                    if (circleGraphic != null && circleGraphic.Symbol != null)
                                    {
                                        // When present, the symbol must be a SimpleFillSymbol with
                                        // a SimpleLineSymbol outline, since its members are read
                                        // without further checks.
                                        SimpleFillSymbol simpleFillSymbol = circleGraphic.Symbol as SimpleFillSymbol;
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "Color", simpleFillSymbol.Color.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "Style", simpleFillSymbol.Style.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "OutlineColor", ((SimpleLineSymbol)simpleFillSymbol.Outline).Color.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "OutlineStyle", ((SimpleLineSymbol)simpleFillSymbol.Outline).Style.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "OutlineWidth", ((SimpleLineSymbol)simpleFillSymbol.Outline).Width.ToString());
                                    }

                                    Graphic centerGraphic = circleInfo.CenterGraphic;
                                    if (centerGraphic != null && centerGraphic.Symbol != null)
                                    {
                                        // When present, the center symbol must be a
                                        // SimpleMarkerSymbol, since its members are read without a
                                        // null check.
                                        SimpleMarkerSymbol simpleMarkerSymbol = centerGraphic.Symbol as SimpleMarkerSymbol;
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CenterMarkerColor", simpleMarkerSymbol.Color.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CenterMarkerStyle", simpleMarkerSymbol.Style.ToString());
                                        AddXmlTextNode(xmlDocument, circleInfoSymbolNode, "CenterMarkerSize", simpleMarkerSymbol.Size.ToString());
                                    }
                                }
                            }
                    }
                }

                else if (geometryType == GeometryTypeEnum.PropagationClubGeometry.ToString())
                {
                    if (graphic.Attributes["PropagationClub"] != null && graphic.Attributes["PropagationClubGuid"] != null)
                    {
                        // PropagationClub objects are also written once per guid, with the guid
                        // recorded even when the object is null.
                        string guidString = graphic.Attributes["PropagationClubGuid"].ToString();
                        if (!propagationClubDictionary.ContainsKey(guidString))
                        {
                            PropagationClub propagationClub = (PropagationClub)graphic.Attributes["PropagationClub"];
                            propagationClubDictionary.Add(guidString, propagationClub);
                            if (propagationClub != null)
                            {
                                XmlNode propagationClubNode = xmlDocument.CreateElement("PropagationClubSymbol");
                                graphicsNode.AppendChild(propagationClubNode);

                                string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                                string zIndex = graphic.ZIndex.ToString();
                                AddXmlTextNode(xmlDocument, propagationClubNode, "GeometryType", geometryType);
                                AddXmlTextNode(xmlDocument, propagationClubNode, "GroupKey", groupKey);
                                AddXmlTextNode(xmlDocument, propagationClubNode, "ZIndex", zIndex);

                                // AngleDirection, LinkToWind and CompleteCircle are stored in
                                // their ToString form.
                                string angleDirection = propagationClub.AngleDirection.ToString();
                                AddXmlTextNode(xmlDocument, propagationClubNode, "AngleDirection", angleDirection);

                                string linkToWind = propagationClub.LinkToWind.ToString();
                                AddXmlTextNode(xmlDocument, propagationClubNode, "LinkToWind", linkToWind);

                                string completeCircle = propagationClub.CompleteCircle.ToString();
                                AddXmlTextNode(xmlDocument, propagationClubNode, "CompleteCircle", completeCircle);

                                // Da noch Bezug auf GP vorhanden ist, wird Punkt einzeln zu Speicherung extrahiert.
                                MapPoint PropagationClubStartPoint = propagationClub.MapPoints.ElementAt(0);
                                // ElementAt(0) throws on an empty MapPoints sequence, so a club
                                // needs at least one point before saving. Only this first point is
                                // written.
                                AddXmlTextNode(xmlDocument, propagationClubNode, "StartPoint_X", PropagationClubStartPoint.X.ToString());
                                AddXmlTextNode(xmlDocument, propagationClubNode, "StartPoint_Y", PropagationClubStartPoint.Y.ToString());

                                // Element einzeln ergänzen
                                List<PropagationClubElement> propagationClubElements = propagationClub.Parts;
                                // Each entry of Parts becomes one PropagationClubElement child in
                                // list order, so the file keeps the order of the parts. An empty
                                // Parts list still writes an empty PropagationClubElementList.
                                XmlNode propagationClubElementListNode = xmlDocument.CreateElement("PropagationClubElementList");
                                propagationClubNode.AppendChild(propagationClubElementListNode);
                                foreach (PropagationClubElement propagationClubElement in propagationClubElements)
                                {
                                    XmlNode propagationClubElementListItemNode = xmlDocument.CreateElement("PropagationClubElement");
                                    propagationClubElementListNode.AppendChild(propagationClubElementListItemNode);

                                    string angleAperture = propagationClubElement.AngleAperture.ToString();
                                    string completeCircleElement = propagationClubElement.CompleteCircle.ToString();
                                    string distance = propagationClubElement.Distance.ToString();
                                    // ElementColor is written in its ToString form, so its text
                                    // format depends on the color type it holds.
                                    string elementColor = propagationClubElement.ElementColor.ToString();
                                    string enabled = propagationClubElement.Enabled.ToString();
                                    string innerRadius = propagationClubElement.InnerRadius.ToString();

                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "AngleAperture", angleAperture);
                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "CompleteCircle", completeCircleElement);
                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "Distance", distance);
                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "ElementColor", elementColor);
                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "Enabled", enabled);
                                    AddXmlTextNode(xmlDocument, propagationClubElementListItemNode, "InnerRadius", innerRadius);
                                }
                            }
                        }
                    }
                }
                    
                else if (graphicGeometryType == GeometryType.Point )
                {
                    // Adhoc: Points through shapes are currently not saved because exception is caused.
                    Esri.ArcGISRuntime.Geometry.Geometry pointGeometry = graphic.Geometry;
                }

                else if (graphicGeometryType == GeometryType.Polygon)
                {
                    // GroupKey is read before the element is created because it decides which
                    // element name is used.
                    string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");

                    // distinguish Graphics that posess a group box.
                    XmlNode polylineSymbolNode = null;
                    // A polygon counts as a grouping box only when it is an OutlineGraphic and has
                    // a non-blank GroupKey. Example: an OutlineGraphic whose GroupKey is a single
                    // space becomes a PolygonSymbol, because IsNullOrWhiteSpace is true.
                    if (graphic is OutlineGraphic && !string.IsNullOrWhiteSpace(groupKey))
                    {
                        polylineSymbolNode = xmlDocument.CreateElement("GroupingBoxSymbol");
                    }
                    else
                    {
                        polylineSymbolNode = xmlDocument.CreateElement("PolygonSymbol");
                    }

                    graphicsNode.AppendChild(polylineSymbolNode);

                    string zIndex = graphic.ZIndex.ToString();

                    // For plain shapes, geometryType is the attribute value read above, which
                    // matched none of the named kinds; the element name is what tells the kinds
                    // apart.
                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "GeometryType", geometryType);
                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "GroupKey", groupKey);
                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "ZIndex", zIndex);

                    // The fill style is optional. Without a SimpleFillSymbol, only the header and
                    // the points are written; when present, its Outline must be a
                    // SimpleLineSymbol.
                    SimpleFillSymbol simpleFillSymbol = graphic.Symbol as SimpleFillSymbol;
                    if (simpleFillSymbol != null)
                    {
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "Color", simpleFillSymbol.Color.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "Style", simpleFillSymbol.Style.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "OutlineColor", ((SimpleLineSymbol)simpleFillSymbol.Outline).Color.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "OutlineStyle", ((SimpleLineSymbol)simpleFillSymbol.Outline).Style.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "OutlineWidth", ((SimpleLineSymbol)simpleFillSymbol.Outline).Width.ToString());
                    }

                    // This branch runs only for GeometryType.Polygon, so the cast matches. The
                    // polygon needs at least one part, and only the first part's points are
                    // written.
                    IEnumerable<MapPoint> mapPoints = (graphic.Geometry as Esri.ArcGISRuntime.Geometry.Polygon).Parts[0].GetPoints();

                    XmlNode pointListNode = xmlDocument.CreateElement("PointList");
                    polylineSymbolNode.AppendChild(pointListNode);

                    foreach (MapPoint mapPoint in mapPoints)
                    {
                        XmlNode pointNode = xmlDocument.CreateElement("Point");
                        pointListNode.AppendChild(pointNode);
                        AddXmlTextNode(xmlDocument, pointNode, "X", mapPoint.X.ToString());
                        AddXmlTextNode(xmlDocument, pointNode, "Y", mapPoint.Y.ToString());
                    }
                }

                else if (graphicGeometryType == GeometryType.Polyline )
                {
                    // Polylines never become grouping boxes; each one writes a PolylineSymbol with
                    // the shared header.
                    XmlNode polylineSymbolNode = xmlDocument.CreateElement("PolylineSymbol");
                    graphicsNode.AppendChild(polylineSymbolNode);

                    string groupKey = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GroupKey");
                    string zIndex = graphic.ZIndex.ToString();

                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "GeometryType", geometryType);
                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "GroupKey", groupKey);
                    AddXmlTextNode(xmlDocument, polylineSymbolNode, "ZIndex", zIndex);

                    Polyline polyline = graphic.Geometry as Polyline;
                    // The line style is optional: a symbol of another type leaves Color, Style and
                    // Width out, but the points are still written.
                    SimpleLineSymbol simpleLineSymbol = graphic.Symbol as SimpleLineSymbol;

                    if (simpleLineSymbol != null)
                    {
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "Color", simpleLineSymbol.Color.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "Style", simpleLineSymbol.Style.ToString());
                        AddXmlTextNode(xmlDocument, polylineSymbolNode, "Width", simpleLineSymbol.Width.ToString()); 
                    }

                    // The polyline needs at least one part; only the first part's points are
                    // written, so any further paths are not kept.
                    IEnumerable<MapPoint> mapPoints = polyline.Parts[0].GetPoints();

                    XmlNode pointListNode = xmlDocument.CreateElement("PointList");
                    polylineSymbolNode.AppendChild(pointListNode);

                    foreach (MapPoint mapPoint in mapPoints)
                    {
                        XmlNode pointNode = xmlDocument.CreateElement("Point");
                        pointListNode.AppendChild(pointNode);
                        AddXmlTextNode(xmlDocument, pointNode, "X", mapPoint.X.ToString());
                        AddXmlTextNode(xmlDocument, pointNode, "Y", mapPoint.Y.ToString());
                    }
                }
            }

            // Build group hierarchy dictionary within model and serialize afterwards in Xml document.
            XmlNode groupingBoxHierarchyNode = xmlDocument.CreateElement("GroupingBoxHierarchy");
            // The hierarchy is appended after every graphic element, so it is the last child of
            // Graphics.
            graphicsNode.AppendChild(groupingBoxHierarchyNode);
            // Each entry maps a parent group key to a list of child keys. One GroupingBoxItem is
            // written per entry, holding the parent's GroupKey and a GroupingBoxChildList with one
            // ChildGroupKey per child. Example: parent A with children B and C gives GroupKey A
            // and two ChildGroupKey elements, B then C. A parent with an empty list still gets an
            // empty child list.
            foreach (KeyValuePair<string, List<string>> keyValuePair in _groupingBoxHierarchyDict)
            {
                XmlNode groupingBoxHierarchyItemNode = xmlDocument.CreateElement("GroupingBoxItem");
                groupingBoxHierarchyNode.AppendChild(groupingBoxHierarchyItemNode);

                string parentGroupKeyString = keyValuePair.Key;
                List<string> childsGroupKeyStringList = keyValuePair.Value;

                AddXmlTextNode(xmlDocument, groupingBoxHierarchyItemNode, "GroupKey", parentGroupKeyString);

                // Childs nodes list container
                XmlNode groupingBoxHierarchyItemChildListNode = xmlDocument.CreateElement("GroupingBoxChildList");
                groupingBoxHierarchyItemNode.AppendChild(groupingBoxHierarchyItemChildListNode);

                // Child nodes
                foreach (string childGroupKeyString in childsGroupKeyStringList)
                {
                    AddXmlTextNode(xmlDocument, groupingBoxHierarchyItemChildListNode, "ChildGroupKey", childGroupKeyString);
                }
            }
        }


        /// <summary>
        /// Builds graphics from the document through CreateGraphicObjectsFromXmlDocument and adds
        /// them to the map. Graphics already on the map are not removed; the restored ones are
        /// added alongside them.
        /// </summary>
        internal async Task RestoreGraphicObjectsFromXmlDocument(XmlDocument xmlDocument)
        {
            // The helper does all the XML parsing and graphic creation; this method only places
            // the result.
            List<Graphic> graphicList = await CreateGraphicObjectsFromXmlDocument(xmlDocument);

            // An empty result leaves both the overlay and the collection list untouched.
            if (graphicList.Count > 0)
            {
                // hier nicht durch aufhübschen gehen, denn das führt zu einem Change && IsGraphicChanged
                GraphicsUtil.AddGraphicsToGraphicsOverlay(_pThematicMapViewModel.GetElementGraphicsOverlay(), graphicList);
                // The overlay only displays the graphics. Registering them in the collection list
                // as well is what lets AddGraphicObjectsToXmlDocument, which iterates this list,
                // write them on the next save.
                _pThematicMapViewModel.GetGraphicCollectionList().AddRange(graphicList);   // nicht updaten lassen durch IsGraphicChanged
            }
        }
    }
}
