namespace TCAMShared.Data
{
    /// <summary>
    /// Kinds of drawing element. The name of a value is stored in a graphic's "GeometryType"
    /// attribute and compared by name, so every spelling of one kind is an alias of one value:
    /// the drawing tool, the element it creates and its saved form.
    /// </summary>
    public enum GeometryTypeEnum
    {
        Point,
        Line,
        Polyline,
        Polygon,
        Triangle,
        Rectangle,
        Arrow,
        Arrow3PointSymbol,
        Ellipse,
        Ellipse_Defence,
        Ellipse_Offence,
        Freehand,
        SensorLine,
        Circle,
        TextInRectangle,
        SymbolInRectangle,
        HazardPlate,
        PropagationClub,
        LPolygon,
        Sector,
        PropagationRay,
        PropagationLine,
        DeadArea,
        Picture,

        PointSymbol = Point,
        DistanceLineSymbol = Line,
        PolylineSymbol = Polyline,
        PolygonSymbol = Polygon,
        TriangleSymbol = Triangle,
        Rectangle2PointSymbol = Rectangle,
        ArrowSymbol = Arrow,
        EllipseSymbol = Ellipse,
        FreehandSymbol = Freehand,
        HandDrawLine = Freehand,
        CircleSymbol = Circle,
        CircleInfoGeometry = Circle,
        Text = TextInRectangle,
        TextSymbol = TextInRectangle,
        TextRectangleSymbol = TextInRectangle,
        TextInRectangleGeometry = TextInRectangle,
        TacticalSymbol = SymbolInRectangle,
        Symbol = SymbolInRectangle,
        RectangleSymbol = SymbolInRectangle,
        SymbolInRectangleGeometry = SymbolInRectangle,
        DangerousSign = HazardPlate,
        HazardPlateGeometry = HazardPlate,
        ElementEinsatzstelleGeoStatusWarnung = HazardPlate,
        LineSegmentSymbol = PropagationClub,
        EPolygon = PropagationClub,
        PropagationClubGeometry = PropagationClub,
        PropagationClubGeometryType = PropagationClub
    }
}
