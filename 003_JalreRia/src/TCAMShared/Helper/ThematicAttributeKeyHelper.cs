/*
 * Key strings shared by the code that writes drawing attributes and the code that reads them;
 * since they are const, changing a value makes attributes stored under the old string stop
 * matching.
 */
namespace TCAMShared.Helper
{
    /// <summary>
    /// Keys of the attributes that drawing elements carry on their graphics.
    /// </summary>
    public static class ThematicAttributeKeyHelper
    {
        public const string GEOMETRYTYPE = "GeometryType";
        public const string GRAPHICSOVERLAYID = "GraphicsOverlayId";
        public const string AREA = "Area";
        /// <summary>
        /// The same text as the GeometryTypeEnum value name, as is PROPAGATIONCLUB.
        /// </summary>
        public const string SYMBOLINRECTANGLE = "SymbolInRectangle";
        public const string SYMBOLINRECTANGLEGUID = "SymbolInRectangleGuid";
        public const string PROPAGATIONCLUB = "PropagationClub";
        public const string PROPAGATIONCLUBGUID = "PropagationClubGuid";
        public const string ARCNUMBER = "ArcNumber";
        public const string AREAFORUNIONPART0AND3 = "AreaForUnionPart0And3";
        public const string CIRCLEINFO = "CircleInfo";
    }
}
