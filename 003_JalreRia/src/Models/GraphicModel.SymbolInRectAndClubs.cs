/*
 * Handles two kinds of compound map graphics: symbol-in-rectangle groups (an outline rectangle, a
 * picture, and optional damage-account text and info symbol) and propagation clubs (arc graphics
 * that share a club GUID and each carry an arc number). Each member graphic points back to its
 * owner through attributes, so members are found either from the object stored in an attribute or
 * by scanning one graphics overlay for a matching GUID. Deleting a group removes every member from
 * its own overlay and from the view model's graphic collection list. After a drag or rotation,
 * UpdatePropagationClubs works out the offset once and calls ChangePropagationClubAfterMoving for
 * each graphic. A shared dictionary makes each club rebuild only once, while every selected
 * graphic copies its new geometry from the rebuilt part. UpdateOutlineBoxGraphic merges the
 * extents of the selected graphics into one selection rectangle, which GetRectangle builds.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using TCAMShared.Data;
using TCAMShared.Helper;
using EvreNor;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using Geometry = Esri.ArcGISRuntime.Geometry;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Use to find the outline box of the selected rectangle in the Enhanced Tactical  Symbol Editor mode.
        /// </summary>
        /// <param name="sirGraphic"></param>
        /// <returns></returns>
        internal OutlineGraphic FindRectGraphicForSymbol(Graphic sirGraphic)
        {
            // Stays null when either attribute is missing, so callers must handle a null outline
            // box.
            OutlineGraphic pArcSelected = null;
            if (sirGraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE] != null &&
                sirGraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLEGUID] != null)
            {
                var sirGraphicGuid = sirGraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLEGUID].ToString();
                // The attribute holds the SymbolInRectangle object itself, and the outline box is
                // its RectGraphic. An explicit cast throws InvalidCastException if the attribute
                // holds another type.
                SymbolInRectangle? symbolInRectangle = (SymbolInRectangle)sirGraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE];
                if (symbolInRectangle != null)
                {
                    pArcSelected = symbolInRectangle.RectGraphic;
                }
            }
            return pArcSelected;
        }

        /// <summary>
        /// Update new geometry after moving featurelayerrsourceEditSymbol
        /// </summary>
        /// <param name="graphic"></param>
        /// <param name="SymbolInRectangleIdDic"></param>
        /// <param name="diffXForProp"></param>
        /// <param name="diffYForProp"></param>
        internal void ChangeSymbolAfterMoving(Graphic graphic,
        Dictionary<string, SymbolInRectangle> SymbolInRectangleIdDic, double diffXForProp, double diffYForProp)
        {
            // The dictionary is keyed by the group GUID, so each SymbolInRectangle is resized only
            // once per batch, even when several of its member graphics are in the moved set.
            if (graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLEGUID] != null &&
                graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE] != null)
            {
                var symbolInRectangleGuid = graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLEGUID].ToString();

                if (!SymbolInRectangleIdDic.ContainsKey(symbolInRectangleGuid))
                {
                    SymbolInRectangle? symbolInRectangle = (SymbolInRectangle)graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE];
                    if (symbolInRectangle != null)
                    {
                        // Converts the rectangle's map geometry to its current size on screen, so
                        // the picture can be resized to fill the moved rectangle.
                        Size WH = _pThematicMapViewModel.GetScreenWidthAndHeight(symbolInRectangle.RectGraphic.Geometry, _pThematicMapViewModel.PThematicMapContent);
                        //added to avoid the bug that the RectGraphic is restored to the original position when the symbol is edited in the navigation mode
                        if (WH.Width == 0.00001 || WH.Height == 0.00001)
                        {
                            // Returning here also leaves the GUID out of the dictionary, so
                            // another member graphic of the same symbol in the batch gets another
                            // attempt.
                            return;
                        }
                        symbolInRectangle.RectWidthScreen = WH.Width;
                        symbolInRectangle.RectHeightScreen = WH.Height;
                        // The explicit cast throws if the picture graphic carries any symbol type
                        // other than PictureMarkerSymbol.
                        PictureMarkerSymbol symbol = (PictureMarkerSymbol)symbolInRectangle.PictureGraphic.Symbol;//the width of the image for TS editor may not fit exactly to the rect.
                        symbol.Width = symbolInRectangle.RectWidthScreen;
                        symbol.Height = symbolInRectangle.RectHeightScreen;

                    }
                    // Recording the GUID marks this group as handled for the rest of the batch.
                    // The ContainsKey check above keeps Dictionary.Add from throwing on a
                    // duplicate key.
                    SymbolInRectangleIdDic.Add(symbolInRectangleGuid, symbolInRectangle);
                }
            }
        }


        /// <summary>
        /// Design to Edit SymbolInRectangle
        /// </summary>
        /// <param name="graphic"></param>
        internal void UpdateSymbolAfterEdit(Graphic graphic)
        {
            // The explicit cast throws InvalidCastException for a graphic that is not an
            // OutlineGraphic. A null graphic becomes null and is stopped by the short-circuit
            // check below.
            var outlinegraphic = (OutlineGraphic)graphic;
            if ((outlinegraphic != null) && outlinegraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE] != null &&
                graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLEGUID] != null)
            {
                SymbolInRectangle? symbolInRectangle = (SymbolInRectangle)outlinegraphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE];
                if (symbolInRectangle != null)
                {
                    //let the symbolInRectangle update itself and its key members.
                    symbolInRectangle.UpdateSymbolAfterEditRectGraphic(outlinegraphic);
                }
            }
        }

        /// <summary>
        /// Find all graphics ovreylay elements of SymbolInRectangle
        /// </summary>
        /// <param name="graphic"></param>
        /// <returns></returns>
        internal List<Graphic> FindAllSymbolInRectangleMembers(Graphic graphic)
        {
            // Returns an empty list when the graphic carries no SymbolInRectangle, so callers can
            // iterate without a null check.
            List<Graphic> graphicList = new List<Graphic>();
            if (graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE] != null)
            {
                var symbolInRectangle = (SymbolInRectangle)graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE];
                if (symbolInRectangle != null)
                {
                    // The rectangle and picture are always listed, in that order. The
                    // damage-account text and the info symbol are added after them only when they
                    // exist.
                    graphicList.Add(symbolInRectangle.RectGraphic);
                    graphicList.Add(symbolInRectangle.PictureGraphic);
                    if (symbolInRectangle.DamageAccountTextGraphic != null) graphicList.Add(symbolInRectangle.DamageAccountTextGraphic);
                    if (symbolInRectangle.InfoSymbolGraphic != null) graphicList.Add(symbolInRectangle.InfoSymbolGraphic);
                }
            }
            return graphicList;
        }

        /// <summary>
        /// Delete all graphics belonging to the SymbolInRectangle
        /// </summary>
        /// <param name="graphic"></param>
        internal void DeleteSymbolInRectangle(Graphic graphic)
        {
            if (graphic.Attributes[ThematicAttributeKeyHelper.SYMBOLINRECTANGLE] != null)
            {
                // The member list is built from the clicked graphic's own SymbolInRectangle, so
                // clicking any member deletes the whole group.
                List<Graphic> graphicList = FindAllSymbolInRectangleMembers(graphic);
                foreach (Graphic gigInRectangle in graphicList)
                {
                    // Each member may sit in a different overlay, so the overlay id is read per
                    // member. A blank or whitespace id skips removal from the overlay but not from
                    // the collection list.
                    string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(gigInRectangle, ThematicAttributeKeyHelper.GRAPHICSOVERLAYID);

                    if (!string.IsNullOrWhiteSpace(graphicsOverlayId))
                    {
                        GraphicsOverlay? gOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                        if (gOverlay != null)
                        {
                            gOverlay.Graphics.Remove(gigInRectangle);
                        }
                    }

                    // Removing from both the overlay and the view model's collection list keeps
                    // the drawn graphics and that list in step.
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(gigInRectangle);
                    }
                }
            }
            // This sits outside the if, so the tactical symbol border is collapsed even when the
            // graphic was not part of a symbol-in-rectangle.
            _mainViewModel.TacticalSymbolBorderVisibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Find all graphic members of the propagation club
        /// </summary>
        /// <param name="gPropClubArc"></param>
        /// <param name="pcGuid"></param>
        /// <returns></returns>
        internal List<Graphic> FindAllPropClubMembers(Graphic gPropClubArc, string pcGuid)
        {
            // Members are searched for only in the overlay named by the passed graphic, so club
            // graphics stored in other overlays are not returned.
            List<Graphic> graphicList = new List<Graphic>();

            //if the Graphic is a PropagationClub structure's arc element
            if (gPropClubArc.Attributes[ThematicAttributeKeyHelper.GRAPHICSOVERLAYID] != null)
            {
                var graphicsOverlayId = gPropClubArc.Attributes[ThematicAttributeKeyHelper.GRAPHICSOVERLAYID].ToString();
                var gCollection = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId).Graphics;
                if (gCollection.Count > 0)
                {
                    for (int i = 0; i < gCollection.Count; i++)
                    {
                        Graphic? m_Graphic = gCollection.ElementAt(i);
                        // Matching is by string equality of the club GUID attribute. The Contains
                        // check keeps the same graphic from being listed twice.
                        if (m_Graphic != null && m_Graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null &&
                            m_Graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString().Equals(pcGuid))
                        {
                            if (!graphicList.Contains(m_Graphic))
                                graphicList.Add(m_Graphic);
                        }
                    }
                }
            }
            return graphicList;
        }

        /// <summary>
        /// The selected PropClub always is the outter arc part!
        /// </summary>
        /// <param name="propClubGraphic"></param>
        /// <returns></returns>
        internal Graphic FindSelectedArcForPropClub(Graphic propClubGraphic, bool showArea)
        {
            // Returns null when the overlay id, club GUID or club object attribute is missing.
            Graphic pArcSelected = null;
            if (propClubGraphic.Attributes[ThematicAttributeKeyHelper.GRAPHICSOVERLAYID] != null && propClubGraphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null)
            {
                var propClubGuid = propClubGraphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();
                var graphicsOverlayId = propClubGraphic.Attributes[ThematicAttributeKeyHelper.GRAPHICSOVERLAYID].ToString();
                GraphicsOverlay? graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);//群圖們
                if (propClubGraphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB] != null)
                {
                    var propClub = (PropagationClub)propClubGraphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB];

                    //if the selected graphic is the single part of the propClub  set it to the outerest circle part
                    if ((int)propClubGraphic.Attributes[ThematicAttributeKeyHelper.ARCNUMBER] < 3)
                    {
                        pArcSelected = FindThirdPropClubArc(propClubGuid, graphicsOverlay, showArea);//the 4th element(arcNo=3) is the outer arc for user choice；the first one is the inner arc
                    }
                    else
                    {
                        pArcSelected = propClubGraphic;

                    }
                }
            }
            return pArcSelected;
        }

        /// <summary>
        /// The selected Meas.Rings always is the outter arc part!
        /// </summary>
        /// <param name="cGraphic"></param>
        /// <returns></returns>
        private Graphic FindSelectedCircle(Esri.ArcGISRuntime.Layers.Graphic cGraphic)
        {
            //找到編輯時所選範圍的外圈
            Esri.ArcGISRuntime.Layers.Graphic pCircleSelected = null;
            // Returns the CircleGraphic stored in the graphic's CircleInfo attribute, or null when
            // that attribute is absent.
            if (cGraphic.Attributes[ThematicAttributeKeyHelper.CIRCLEINFO] != null)
            {
                CircleInfo? circleInfo = (CircleInfo)cGraphic.Attributes[ThematicAttributeKeyHelper.CIRCLEINFO];
                //if the selected graphic is the single part of the propClub  set it to the outerest circle part
                if (circleInfo != null)
                {
                    pCircleSelected = circleInfo.CircleGraphic;
                }

            }
            return pCircleSelected;
        }

        /// <summary>
        /// Delete the whole propagation club while one graphic member of the club is modified
        /// </summary>
        /// <param name="graphic">the graphic of clicking </param>
        internal void DeletePropagationClubGraphic(Graphic graphic)
        {
            if (graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null)
            {
                var propClubGuid = graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();
                // Members are gathered by GUID from the clicked graphic's overlay. Each one is
                // then removed from the overlay named in its own attribute and from the collection
                // list.
                List<Graphic> graphicList = FindAllPropClubMembers(graphic, propClubGuid);
                if (graphicList.Count > 0)
                {
                    foreach (var gArc in graphicList)
                    {
                        string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(gArc, ThematicAttributeKeyHelper.GRAPHICSOVERLAYID);

                        if (!string.IsNullOrWhiteSpace(graphicsOverlayId))
                        {
                            GraphicsOverlay? gOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                            if (gOverlay != null)
                            {
                                gOverlay.Graphics.Remove(gArc);
                            }
                        }

                        if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                        {
                            _pThematicMapViewModel.GetGraphicCollectionList().Remove(gArc);
                        }
                    }
                }
                // Unlike DeleteSymbolInRectangle, the border is collapsed only when the clicked
                // graphic carried a club GUID.
                _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 傳入一個圖形，判斷是否為傳播單位中的第三個節點（Outermost circle ）
        /// </summary>
        /// <param name="pcGuid"></param>
        /// <param name="graphicsOverlay"></param>
        /// <param name="showArea"></param>
        /// <returns></returns>
        internal Graphic FindThirdPropClubArc(string pcGuid, GraphicsOverlay graphicsOverlay, bool showArea)
        {
            // One pass over the overlay remembers the club's arc 0 (inner) and arc 3 (outer)
            // graphics. The arc 0 graphic is needed only for the optional area calculation below.
            Esri.ArcGISRuntime.Layers.GraphicCollection? graphicCollection = graphicsOverlay.Graphics;
            Esri.ArcGISRuntime.Layers.Graphic? m_GraphicSelected = null;
            Esri.ArcGISRuntime.Layers.Graphic? m_GraphicPart0 = null;
            if (graphicCollection.Count > 0)
            {
                for (int i = 0; i < graphicCollection.Count; i++)
                {
                    Esri.ArcGISRuntime.Layers.Graphic? m_Graphic = graphicCollection.ElementAt(i);
                    if (m_Graphic != null && m_Graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null)
                    {
                        string tmpPropClubId = m_Graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();
                        // ARCNUMBER is unboxed for every graphic that has a club GUID, before the
                        // GUID is compared. Every such graphic in the overlay must therefore carry
                        // an int ARCNUMBER, or the unboxing throws.
                        int arcNumber = (int)m_Graphic.Attributes[ThematicAttributeKeyHelper.ARCNUMBER];
                        if (tmpPropClubId.Equals(pcGuid))
                        {
                            if (arcNumber == 0)
                            {
                                m_GraphicPart0 = m_Graphic;
                            }
                            else if (arcNumber == 3)
                            {
                                // If more than one arc-3 graphic matches, the last one seen wins,
                                // unless the scan stops early.
                                m_GraphicSelected = m_Graphic;
                                if (!((PropagationClub)m_Graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB]).Parts[0].Enabled)
                                {
                                    // Stopping at the first arc 3 when part 0 is disabled means an
                                    // arc 0 placed later in the collection is never recorded, so
                                    // the area step below is then skipped.
                                    break;
                                }
                            }
                        }
                    }

                }
            }

            // The area is computed only when requested, when both arcs were found, when the club
            // is not a complete circle and when arc 3 has no area stored yet. The value is cached
            // on the arc-3 graphic, so later calls reuse it.
            if (showArea && m_GraphicPart0 != null && m_GraphicSelected != null &&
                m_GraphicPart0.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB] != null &&
                m_GraphicSelected.Attributes[ThematicAttributeKeyHelper.AREAFORUNIONPART0AND3] == null &&
                !((PropagationClub)m_GraphicPart0.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB]).CompleteCircle)
            {
                Geometry.Geometry gPropPart0 = m_GraphicPart0.Geometry;
                Geometry.Geometry gPropSelected = m_GraphicSelected.Geometry;
                // The union of the inner and outer arc geometries gives one shape whose geodesic
                // area is measured.
                Geometry.Geometry seclctedAndPart0Union = Geometry.GeometryEngine.Union(gPropPart0, gPropSelected);

                if (seclctedAndPart0Union != null)
                {
                    double tmpPropArea = Geometry.GeometryEngine.GeodesicArea(seclctedAndPart0Union, Geometry.GeodeticCurveType.Geodesic);
                    string area = tmpPropArea.ToString();
                    // A positive area is formatted with two decimals and a m² suffix. For example,
                    // 1234.5 becomes "1,234.50 m²" in a culture that groups with commas. Zero or
                    // negative values are stored as plain ToString text.
                    if (tmpPropArea > 0) area = tmpPropArea.ToString("N2") + " m²";
                    m_GraphicSelected.Attributes.Add(ThematicAttributeKeyHelper.AREAFORUNIONPART0AND3, area);
                }
            }
            return m_GraphicSelected;
        }

        /// <summary>
        /// Moves and rotates the propagation club of the graphic and updates the graphic's geometry accordingly
        /// </summary>
        /// <param name="graphic"></param>
        /// <param name="propClubGuidDic"></param>
        /// <param name="diffXForProp"></param>
        /// <param name="diffYForProp"></param>
        /// <param name="rotatedAngle"></param>
        internal void ChangePropagationClubAfterMoving(Graphic graphic, Dictionary<string, PropagationClub> propClubGuidDic, double diffXForProp,
            double diffYForProp, double rotatedAngle)
        {
            // Stays -1 until read from the graphic. The index guard below relies on that.
            int arcNumber = -1;
            if (graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null && graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB] != null)
            {
                var propClubGuid = graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();
                // The first member graphic of a club does the move, rotation and rebuild. Later
                // members in the same batch skip straight to copying geometry from the rebuilt
                // parts.
                if (!propClubGuidDic.ContainsKey(propClubGuid))
                {
                    var propClub = (PropagationClub)graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB];
                    if (propClub.MapPoints != null)
                    {
                        // For example, an offset of (10, -5) moves the centre MapPoints[0] from
                        // (100, 200) to (110, 195). The other map points are left for the rebuild
                        // to reposition.
                        if (Math.Abs(diffXForProp) > 0 || Math.Abs(diffYForProp) > 0)
                        {
                            //update the polygon geometry and let the other parts move acccordingly.
                            MapPoint? propCenterPoint = propClub.MapPoints.ElementAt(0);
                            MapPoint? newCenterPointForProp = new MapPoint(propCenterPoint.X + diffXForProp,
                               propCenterPoint.Y + diffYForProp, _pThematicMapViewModel.GetSpatialReference());
                            List<MapPoint>? mapPoints = propClub.MapPoints;
                            // Replaces the first element of the club's own list in place, so the
                            // club object stored in the graphic's attributes sees the new centre.
                            mapPoints.RemoveAt(0);
                            mapPoints.Insert(0, newCenterPointForProp);
                        }
                        if (rotatedAngle != 0)
                        {
                            // The rotation is added to the club's current AngleDirection rather
                            // than replacing it, so successive rotations accumulate.
                            propClub.AngleDirection = propClub.AngleDirection + rotatedAngle;
                        }

                        // Regenerates the club's parts from the updated centre and angle. This
                        // must happen before the Parts are read below, or the graphic would
                        // receive stale geometry.
                        PropagationClubVM.RebuildPropagationClub(propClub);

                        //Update the geometry of graphic accordingly
                        string propClubGUID = graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();

                        string graphicsOverlayId = graphic.Attributes[ThematicAttributeKeyHelper.GRAPHICSOVERLAYID].ToString();
                        GraphicsOverlay? gOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                        List<Graphic> propClubGraphicList = new List<Graphic>();
                        // The Enum.Parse round trip evaluates to the name of
                        // GeometryTypeEnum.Circle.
                        PropagationClubVM.DrawPropagationClub(propClub, propClubGUID, false, ((GeometryTypeEnum)Enum.Parse(typeof(GeometryTypeEnum), GeometryTypeEnum.Circle.ToString())).ToString(), null, propClubGraphicList, graphicsOverlayId);

                    }

                    // The club is recorded even when MapPoints is null, so it counts as handled
                    // without being rebuilt.
                    propClubGuidDic.Add(propClubGuid, propClub);
                }

                //Update the selected graphic  ,use the graphic of propClubGuidDic to update the graphic of factdatagraphioc
                arcNumber = (int)graphic.Attributes[ThematicAttributeKeyHelper.ARCNUMBER];
                PropagationClub? m_PropClub = null;
                if (propClubGuidDic.TryGetValue(propClubGuid, out m_PropClub))
                {
                    if (m_PropClub != null && arcNumber > -1)
                    {
                        // ElementAt throws ArgumentOutOfRangeException when the arc number is not
                        // less than the number of parts.
                        Esri.ArcGISRuntime.Layers.Graphic? saveGraphic = m_PropClub.Parts.ElementAt(arcNumber).ElementGraphic;
                        if (saveGraphic != null && saveGraphic.Geometry != null)
                        {
                            // Also re-points the graphic's club attribute at the rebuilt club, so
                            // later lookups through this graphic see the updated parts.
                            graphic.Geometry = saveGraphic.Geometry;

                            //Update propClubData ,  PropClubParts[Part] is PropagationClubElement struct.
                            graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB] = m_PropClub;

                            //保留前一區的面積
                            graphic.Attributes[ThematicAttributeKeyHelper.AREA] = saveGraphic.Attributes[ThematicAttributeKeyHelper.AREA];

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 當拖曳一個地圖要素的時候要對所有面的傳播單位形狀都有影響，所以要改變所有的面的傳播單位形狀
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="startLocation"></param>
        /// <param name="endLocation"></param>
        /// <param name="rotatedAngle"></param>
        internal void UpdatePropagationClubs(List<Graphic> graphics, MapPoint startLocation,
            MapPoint endLocation, double rotatedAngle)
        {
            // A new dictionary is created for each call, so a club is rebuilt once per drag, not
            // once per selected member.
            Dictionary<string, PropagationClub> propClubGuidDic = new Dictionary<string, PropagationClub>();

            // The offset is in map units. For example, a start of (5, 5) and an end of (8, 1) give
            // (3, -4).
            double diffXForProp = endLocation.X - startLocation.X;
            double diffYForProp = endLocation.Y - startLocation.Y;

            // Nothing changes when there is no offset and no rotation.
            if (Math.Abs(diffXForProp) > 0 || Math.Abs(diffYForProp) > 0 || rotatedAngle != 0)
            {
                foreach (var graphic in graphics)
                {
                    if (graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null && graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUB] != null)
                    {
                        this.ChangePropagationClubAfterMoving(graphic, propClubGuidDic,
                            diffXForProp, diffYForProp, rotatedAngle);
                    }
                }
            }
        }

        /// <summary>
        /// To update BoxSelectionGraphic for PropClub and MeasRing
        /// </summary>
        /// <param name="outlineBoxGraphic"></param>
        /// <param name="graphics"></param>
        internal void UpdateOutlineBoxGraphic(OutlineGraphic outlineBoxGraphic, List<Graphic> graphics)
        {
            // -1 marks each bound as not yet set. The first extent found sets the bound, and later
            // extents only widen it.
            double xmin = -1, ymin = -1, xmax = -1, ymax = -1;
            MapPoint[]? minMaxpoints;

            // Each club adds only one extent, the one from its outer arc, however many of its
            // graphics are selected.
            List<string> clubGuidList = new List<string>();
            foreach (var graphic in graphics)
            {
                //to get outline for propClub
                if (graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] != null)
                {
                    var propClubGuid = graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID].ToString();
                    if (!clubGuidList.Contains(propClubGuid))
                    {
                        clubGuidList.Add(propClubGuid);

                        var graphicClub = this.FindSelectedArcForPropClub(graphic, false);
                        // Falls back to the graphic itself when no outer arc is found. The
                        // returned pair is used as lower-left at index 0 and upper-right at index
                        // 1.
                        minMaxpoints = this.GetOutlineMinMaxPoints(graphicClub ?? graphic);
                    }
                    else
                    {
                        minMaxpoints = null;
                    }
                }
                else
                {
                    minMaxpoints = this.GetOutlineMinMaxPoints(graphic);
                }

                // For example, extents (0,0)-(10,5) and (-3,2)-(4,8) give xmin -3, ymin 0, xmax 10
                // and ymax 8.
                if (minMaxpoints != null)
                {
                    if (xmin == -1)
                    {
                        xmin = minMaxpoints[0].X;
                    }
                    else if (minMaxpoints[0].X < xmin)
                    {
                        xmin = minMaxpoints[0].X;
                    }

                    if (ymin == -1)
                    {
                        ymin = minMaxpoints[0].Y;
                    }
                    else if (minMaxpoints[0].Y < ymin)
                    {
                        ymin = minMaxpoints[0].Y;
                    }

                    if (xmax == -1)
                    {
                        xmax = minMaxpoints[1].X;
                    }
                    else if (minMaxpoints[1].X > xmax)
                    {
                        xmax = minMaxpoints[1].X;
                    }

                    if (ymax == -1)
                    {
                        ymax = minMaxpoints[1].Y;
                    }
                    else if (minMaxpoints[1].Y > ymax)
                    {
                        ymax = minMaxpoints[1].Y;
                    }
                }
            }

            //Create rectgangle 
            MapPoint ltPoint = new MapPoint(xmin, ymax, _pThematicMapViewModel.GetSpatialReference());
            // The corners are passed as left-top (xmin, ymax) and right-bottom (xmax, ymin), the
            // order GetRectangle expects. If no graphic yields an extent, every bound stays -1 and
            // the rectangle collapses onto one point.
            MapPoint rbPoint = new MapPoint(xmax, ymin, _pThematicMapViewModel.GetSpatialReference());
            outlineBoxGraphic.Geometry = GetRectangle(ltPoint, rbPoint);
        }

        /// <summary>
        /// 根據graphic的type來決定edit的方式
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rotateAngle"></param>
        internal void RotateGraphicsAtCenter(List<Graphic> graphics, double rotateAngle)
        {
            // A zero angle returns at once, so the selection flags are left unchanged as well.
            if (rotateAngle == 0) return;

            foreach (var graphic in graphics)
            {
                var graphicType = graphic.Geometry.GeometryType;
                if (graphicType == GeometryType.Point)
                {
                    // Point graphics are not rotated, so their geometry stays as it is.
                    var graphicIdTemp = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, ThematicAttributeKeyHelper.GEOMETRYTYPE);
                }
                else if (graphicType == GeometryType.Polygon)
                {
                    // Polygons that belong to a propagation club are skipped here. Clubs turn
                    // instead through AngleDirection in ChangePropagationClubAfterMoving.
                    if (graphic.Attributes[ThematicAttributeKeyHelper.PROPAGATIONCLUBGUID] == null)
                    {
                        var polygon = graphic.Geometry as Polygon;
                        // The pivot is the centre of the polygon's extent. Only the first ring is
                        // read, so the rebuilt polygon contains just that ring.
                        var polygonCenterPoint = polygon.Extent.GetCenter();
                        var vetexList = polygon.Parts[0].GetPoints().ToList();
                        if (vetexList.Count > 0)
                        {
                            // The rotated vertices replace the graphic's geometry in the view
                            // model's spatial reference.
                            var geometry = new Polygon(RotateVerteices(vetexList, rotateAngle, polygonCenterPoint), _pThematicMapViewModel.GetSpatialReference());
                            graphic.Geometry = geometry;
                        }
                    }
                }
                else if (graphicType == GeometryType.Polyline)
                {
                    var polyline = graphic.Geometry as Polyline;
                    // Same approach as for polygons: rotate about the extent centre, using only
                    // the first path.
                    var polyLineCenterPoint = polyline.Extent.GetCenter();
                    var vetexList = polyline.Parts[0].GetPoints().ToList();
                    if (vetexList.Count > 0)
                    {
                        var geometry = new Polyline(RotateVerteices(vetexList, rotateAngle, polyLineCenterPoint), _pThematicMapViewModel.GetSpatialReference());
                        graphic.Geometry = geometry;
                    }
                }

                //Reset selected flag
                graphic.IsSelected = false;
            }
        }

        /// <summary>
        /// Use the two vertices to create a polygon rectangle
        /// </summary>
        /// <param name="leftTopPoint">ESRI style：left-top</param>
        /// <param name="rightBottomPoint">right-bottem</param>
        /// <returns></returns>
        internal Geometry.Polygon GetRectangle(Geometry.MapPoint leftTopPoint, Geometry.MapPoint rightBottomPoint)
        {
            // A null corner gives a null rectangle, and GetRectangle builds nothing in that case.
            if (leftTopPoint == null || rightBottomPoint == null) return null;

            // The point collection is built from the two opposite corners, and the rectangle takes
            // the view model's spatial reference.
            Polygon rectPolygon = new Polygon(GraphicsUtil.GetPointCollection(leftTopPoint, rightBottomPoint),
                _pThematicMapViewModel.GetSpatialReference());

            return rectPolygon;

        }


        #endregion Methods

    }
}
