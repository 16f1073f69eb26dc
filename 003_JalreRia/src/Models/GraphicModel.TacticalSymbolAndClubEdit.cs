/*
 * Adds and edits map graphics for tactical symbols, propagation clubs and circles.
 * AddTacticalSymbolAsync checks an image path and builds a picture marker from the path relative
 * to the tactical symbol root. It places the marker at a given point or one the user picks, and
 * adds it to the caller's list. Unless restoring, it also adds it to the overlay and the map view
 * model's graphic collection, then links it to a grouping box, a surrounding rectangle and damage
 * account data. Editing a club or circle removes its old graphics and draws new ones from the
 * edited data, then clears the edit selection and border. ClearAllGraphics empties two overlays,
 * the collection list and the four grouping dictionaries together.
 */
using Esri.ArcGISRuntime.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using JalreRia.Data;
using JalreRia.Helpers;
using Esri.ArcGISRuntime.Layers;
using System.Text.RegularExpressions;
using JalreRia.UserControls;
using Esri.ArcGISRuntime.Data;

using JalreRia.ViewModels;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Symbology;
using System.ComponentModel;
using System.Windows.Documents;
using NLog;

using System.Xml;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using JalreRia.Models;
using JalreRia.Properties;
using Microsoft.VisualBasic;
using System.Threading.Tasks;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The restore awaits it, so the restored symbol is in its list before the list reaches the
        /// map. Every error is handled inside and shown to the user.
        /// </summary>
        public async Task AddTacticalSymbolAsync(string imageUri, MapPoint myGeometry, string geometryType, string groupKey,
            int zIndex, double angle, double symbolWidth, double symbolHeight, Polygon polygon,
            string damageAccountId, string damageAccountName, string kurzbezeichnung, string bemerkung,
            string einsatzstaerke_1, string einsatzstaerke_2, string einsatzstaerke_3,
            string ausgeruecktDate, string ausgeruecktUhrzeit, string einsatzstelleDate, string einsatzstelleUhrzeit,
            string eingeruecktDate, string eingeruecktUhrzeit,
            bool isRestore, List<Esri.ArcGISRuntime.Layers.Graphic> graphics, Esri.ArcGISRuntime.Controls.GraphicsOverlay graphicsOverlay)
        {
            // Stays null unless the path check or the general catch sets it, so a null message at
            // the end means nothing is shown to the user.
            string message = null;
            Exception exception = null;
            Esri.ArcGISRuntime.Layers.Graphic pictureGraphic = new Esri.ArcGISRuntime.Layers.Graphic();

            try
            {
                // Hides the tactical symbol border and sets the adding flag before the first
                // await.
                _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;
                _isAddingTacticalSymbol = true;

                // A null or blank imageUri skips all work and shows no message.
                if (imageUri != null && imageUri.Trim().Length > 0)
                {
                    // Case-insensitive check that the path has no umlaut or ß; a path containing
                    // "Fähre" fails, sets the message, and no graphic is created.
                    Regex regPath = new Regex(@"^[^äüößÄÜÖ]+$", RegexOptions.IgnoreCase);
                    if (!regPath.IsMatch(imageUri))
                    {
                        message = string.Format("Der Dateipfad \"{0}\" enthält einen oder mehrere Umlaute/Sonderzeichen. Bitte wenden Sie sich an Ihren Administrator. ", imageUri);
                    }
                    else
                    {
                        // Both the image path and the root are turned to forward slashes so the
                        // root can be found inside the path, e.g. "C:\Sym\Fw\a.png" becomes
                        // "C:/Sym/Fw/a.png".
                        string changedImageUri = imageUri;
                        if (imageUri.IndexOf("\\") > -1)
                        {
                            changedImageUri = imageUri.Replace("\\", "/");
                        }

                        string changedTacticalSymbolRoot = _tacticalSymbolRoot;
                        if (changedTacticalSymbolRoot.IndexOf("\\") > -1)
                        {
                            changedTacticalSymbolRoot = changedTacticalSymbolRoot.Replace("\\", "/");
                        }

                        // Add a picture marker symbol from a URI with defined dimensions.
                        PictureMarkerSymbol pictureSymbol = new PictureMarkerSymbol();

                        // Cuts the root off the front: with root "C:/Sym" and path
                        // "C:/Sym/Fw/a.png", ind is 0 and relImageUri is "/Fw/a.png".
                        int ind = changedImageUri.IndexOf(changedTacticalSymbolRoot);
                        string relImageUri = changedImageUri.Substring(ind + changedTacticalSymbolRoot.Length);

                        Uri relUri = AppLocations.Instance.GetRelativeUriToTacticalSymbols(relImageUri);

                        // Awaited so the image source is set before the size fallback and the
                        // dimensions below are applied.
                        await pictureSymbol.SetSourceAsync(relUri);

                        // If either dimension is zero, both are replaced with the size from
                        // GetLastAddedSymbolSize.
                        if (symbolWidth == 0 || symbolHeight == 0)
                        {
                            Size imageSize = GetLastAddedSymbolSize();
                            symbolWidth = imageSize.Width;
                            symbolHeight = imageSize.Height;
                        }

                        pictureSymbol.Width = symbolWidth;
                        pictureSymbol.Height = symbolHeight;

                        pictureSymbol.Angle = angle;

                        // Without a point, the user is asked to pick one on the map; if that is
                        // cancelled, the TaskCanceledException below ends the method silently.
                        if (myGeometry == null)
                        {
                            myGeometry = (MapPoint)await _pThematicMapViewModel.EditorRequestShapeAsyncAsMapPoint();
                        }

                        pictureGraphic.Symbol = pictureSymbol;
                        pictureGraphic.Geometry = myGeometry;

                        // A fresh GUID is made on every call, restore included, and stored as the
                        // symbol's id attribute.
                        Guid guid = Guid.NewGuid();
                        string symbolGraphicId = guid.ToString();

                        pictureGraphic.Attributes.Add("SymbolGraphicId", symbolGraphicId);
                        pictureGraphic.Attributes.Add("GeometryType", geometryType);
                        pictureGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
                        pictureGraphic.Attributes.Add("IconFileName", changedImageUri);

                        // The caller's list always gets the graphic; on restore it is not put on
                        // the overlay or collection list here, because the caller later passes the
                        // list to the map.
                        graphics.Add(pictureGraphic);
                        if (!isRestore)
                        {
                            graphicsOverlay.Graphics.Add(pictureGraphic);
                            PThematicMapViewModel tempMapVM = (PThematicMapViewModel)_pThematicMapViewModel;
                            if (tempMapVM.GetGraphicCollectionList() != null)
                            {
                                tempMapVM.GetGraphicCollectionList().Add(pictureGraphic);
                            }
                        }
                        //zIndex
                        pictureGraphic.ZIndex = zIndex;


                        // Marks that the viewer has a change to pick up.
                        IsChangeForViewerAvailable = true;

                        // Graphic zu GraphicGroupingBox zuordnen
                        TryAddGraphicToGroupBoxList(groupKey, pictureGraphic);

                        // When a rectangle is built for the symbol, its feature carries the
                        // operational data: short name, remark, three strength values and three
                        // date/time pairs.
                        SymbolInRectangle resultSymbolInRectangle = AddSymbolInRectangle(pictureGraphic, polygon, groupKey, isRestore, graphics, graphicsOverlay);
                        if (resultSymbolInRectangle != null)
                        {
                            Esri.ArcGISRuntime.Data.Feature dxsIR = resultSymbolInRectangle.RectGraphic;
                            dxsIR.Attributes.Add("Kurzbezeichnung", kurzbezeichnung);
                            dxsIR.Attributes.Add("Bemerkung", bemerkung);
                            dxsIR.Attributes.Add("Einsatzstaerke_1", einsatzstaerke_1);
                            dxsIR.Attributes.Add("Einsatzstaerke_2", einsatzstaerke_2);
                            dxsIR.Attributes.Add("Einsatzstaerke_3", einsatzstaerke_3);

                            dxsIR.Attributes.Add("AusgeruecktDate", ausgeruecktDate);
                            dxsIR.Attributes.Add("AusgeruecktUhrzeit", ausgeruecktUhrzeit);
                            dxsIR.Attributes.Add("EinsatzstelleDate", einsatzstelleDate);
                            dxsIR.Attributes.Add("EinsatzstelleUhrzeit", einsatzstelleUhrzeit);
                            dxsIR.Attributes.Add("EingeruecktDate", eingeruecktDate);
                            dxsIR.Attributes.Add("EingeruecktUhrzeit", eingeruecktUhrzeit);
                        }

                        // Einsatzstellen-Informationen entsprechend setzen
                        if (!string.IsNullOrWhiteSpace(damageAccountId) || !string.IsNullOrWhiteSpace(kurzbezeichnung))
                        {
                            ChangeTacSymDamageAccount(pictureGraphic, damageAccountId, damageAccountName, kurzbezeichnung, bemerkung, false, isRestore, graphics, graphicsOverlay);
                        }

                    }
                }
            }
            catch(TaskCanceledException)
            {
                //Nothing to do
            }
            catch (Exception exc)
            {
                // Any other failure is kept with a generic message, so the user sees one error
                // dialog and the exception is passed along with it.
                exception = exc;
                message = "Ein taktisches Symbol konnte nicht hinzugefügt werden.";
            }

            if (message != null)
                ErrorMessage.Instance.Show(message, "AddTacticalSymbol", exception, null);
        }

        private void AddPropagationClub(System.Windows.Point mouseDownPos, System.Windows.Point mousePos)
        {
            _propagationClubVM.CreatePropagationClub(mouseDownPos, mousePos);
        }

        internal void EditPropagationClub(Esri.ArcGISRuntime.Layers.Graphic gProClub)
        {
            // Both the club object and its GUID must be on the graphic; otherwise the call does
            // nothing.
            if (gProClub.Attributes["PropagationClub"] != null && gProClub.Attributes["PropagationClubGuid"] != null)
            {
                PropagationClub propagationClub = (PropagationClub)gProClub.Attributes["PropagationClub"];
                // On OK the club is rebuilt and redrawn; on cancel only the edit selection and
                // border are reset.
                if (ShowEditDialog(propagationClub))
                {
                    _propagationClubVM.RebuildPropagationClub(propagationClub);

                    //Neuzeichnung nach change,
                    //alten werden gelöscht und neuzeichnen und zuordnen für mouseOver
                    string graphicsOverlayId = gProClub.Attributes["GraphicsOverlayId"].ToString();
                    // The overlay id is read from the old graphic before that graphic is deleted,
                    // so the new graphics go to the same overlay.
                    Esri.ArcGISRuntime.Controls.GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                    DeletePropagationClubGraphic(gProClub);

                    // The old GUID is reused so the redrawn graphics keep the club's identity for
                    // mouse-over matching.
                    string propClubGuid = gProClub.Attributes["PropagationClubGuid"].ToString();
                    List<Esri.ArcGISRuntime.Layers.Graphic> newGraphics = new List<Esri.ArcGISRuntime.Layers.Graphic>();
                    _propagationClubVM.DrawPropagationClub(propagationClub, propClubGuid, true, TCAMShared.Data.GeometryTypeEnum.PropagationClubGeometryType.ToString(), GraphicsUtil.GetGraphicAttributeNullSafe(gProClub, "GroupKey"), newGraphics, graphicsOverlayId);

                    // New graphics are added to both the overlay and the collection list, so the
                    // two stay in step.
                    GraphicsUtil.AddGraphicsToGraphicsOverlay(graphicsOverlay, newGraphics);

                    _pThematicMapViewModel.GetGraphicCollectionList().AddRange(newGraphics);
                }
                else
                {
                    // Cancel path: clears the selected edit graphic and hides the border.
                    if (EditGraphic != null)
                    {
                        EditGraphic.IsSelected = false;
                        EditGraphic = null;
                    }

                    if (_mainViewModel.PointPolygonLineBorderVisibility == Visibility.Visible)
                    {
                        _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        internal void StartEditCircle(Esri.ArcGISRuntime.Layers.Graphic gCircle)
        {
            //Circle
            if (gCircle.Attributes["CircleInfo"] != null)
            {
                // Opens the circle input window; the edited values come back later through
                // EditCircleInfo.
                CircleInfo ci = (CircleInfo)gCircle.Attributes["CircleInfo"];
                _mainViewModel.ShowCircleInputWindow(ci, false);
            }
        }

        internal void EditCircleInfo(Esri.ArcGISRuntime.Layers.Graphic gCircle, CircleInfo newCircleInfo, bool isSuccessful)
        {
            // Circle
            if (isSuccessful && gCircle.Attributes["CircleInfo"] != null && newCircleInfo != null)
            {
                // Runs only when the input succeeded and both the old and new circle info exist.
                string geometryType = gCircle.Attributes["GeometryType"].ToString();
                string graphicsOverlayId = gCircle.Attributes["GraphicsOverlayId"].ToString();
                Esri.ArcGISRuntime.Controls.GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);

                // Every graphic belonging to the circle is removed from the overlay, when one is
                // found, and from the collection list before the new circle is drawn.
                List<Esri.ArcGISRuntime.Layers.Graphic> oldGraphics = FindAllCircleInfoMembers(gCircle);
                if (oldGraphics.Count > 0)
                {
                    foreach (Esri.ArcGISRuntime.Layers.Graphic g in oldGraphics)
                    {
                        if (graphicsOverlay != null)
                        {
                            graphicsOverlay.Graphics.Remove(g);
                        }
                        PThematicMapViewModel tempMapVM = (PThematicMapViewModel)_pThematicMapViewModel;
                        if (tempMapVM.GetGraphicCollectionList() != null)
                        {
                            tempMapVM.GetGraphicCollectionList().Remove(g);
                        }
                    }
                }

                // If no polygon can be built, the old graphics are already gone and nothing is
                // redrawn.
                Polygon circlePolygon = CreateCircleGeometry(newCircleInfo);
                if (circlePolygon != null)
                {
                    CreateCircleGraphics(newCircleInfo, circlePolygon, geometryType, graphicsOverlay, GraphicsUtil.GetGraphicAttributeNullSafe(gCircle, "GroupKey"));
                }
            }

            // This reset runs in every case, including a failed or cancelled input.
            if (EditGraphic != null)
            {
                EditGraphic.IsSelected = false;
                EditGraphic = null;
            }

            if (_mainViewModel.PointPolygonLineBorderVisibility == Visibility.Visible)
            {
                _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
            }
        }

        internal bool ShowEditDialog(PropagationClub propagationClub)
        {
            bool isOK = false;
            // The dialog is modal over the main window, and the view model's OK and cancel
            // handlers are attached before it opens.
            PropagationClubDialog propagationClubDialog = new PropagationClubDialog(_propagationClubVM, propagationClub);
            propagationClubDialog.Owner = Application.Current.MainWindow;
            propagationClubDialog.edtRadiusMiddle.Focus();
            propagationClubDialog.OKFunction += _propagationClubVM.PropClubDialogOKFunc;
            propagationClubDialog.CancelFunction += _propagationClubVM.PropClubDialogCancelFunc;

            bool? dialResult = propagationClubDialog.ShowDialog();
            // Only an explicit true result counts as OK; false or null returns false.
            if (dialResult == true)
            {
                isOK = true;
            }

            return isOK;
        }

        public void ClearAllGraphics()
        {
            // Only the element overlay and the geocode results overlay are cleared; other overlays
            // keep their graphics.
            Esri.ArcGISRuntime.Controls.GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();

            if (graphicsOverlay != null)
            {
                graphicsOverlay.Graphics.Clear();
            }

            graphicsOverlay = _pThematicMapViewModel.GetGeocodeResultsOverlay();
            if (graphicsOverlay != null)
            {
                graphicsOverlay.Graphics.Clear();
            }
            if (((PThematicMapViewModel)_pThematicMapViewModel).GetGraphicCollectionList() != null)
            {
                ((PThematicMapViewModel)_pThematicMapViewModel).GetGraphicCollectionList().Clear();
            }

            // Grouping state is cleared with the graphics so no group entry points to a graphic
            // that is no longer on the map.
            _groupingBoxHierarchyDict.Clear();
            _groupIdToGraphicListDict.Clear();
            _groupKeyToGroupingBoxGraphicDict.Clear();
            _curSelectedGroupingBoxDict.Clear();
        }

        #region Private Methoden
        /// <summary>
        /// Appends an element named name with value as its text under parentNode; XmlDocument
        /// handles escaping of the text.
        /// </summary>
        internal void AddXmlTextNode(XmlDocument xmlDocument, XmlNode parentNode, string name, string value)
        {
            XmlNode node = xmlDocument.CreateElement(name);
            parentNode.AppendChild(node);
            node.AppendChild(xmlDocument.CreateTextNode(value));
        }
        #endregion
    }
}
