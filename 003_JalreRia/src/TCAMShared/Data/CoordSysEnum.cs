namespace TCAMShared.Data
{
    /// <summary>
    /// Coordinate systems for display, search and the coordinate at a mouse click. The first seven
    /// follow the order of the coordinate combo boxes, whose index is cast from this enum. The
    /// other spellings used in the code name the same systems.
    /// </summary>
    public enum CoordSysEnum
    {
        Dezimalgrad = 0,
        GradDezMin = 1,
        UTM = 2,
        GradMinSek = 3,
        UTMREF = 4,
        GARS = 5,
        GEOREF = 6,
        MAPCOORDS = 7,
        Tokyo_Mercator = 8,

        DecimalDegree = Dezimalgrad,
        DecDeg = Dezimalgrad,
        DD = Dezimalgrad,
        DegreeDecimalMinute = GradDezMin,
        DMM = GradDezMin,
        DDM = GradDezMin,
        UTM_MGRS = UTM,
        DegreeMinuteSecond = GradMinSek,
        DMS = GradMinSek,
        MGRS = UTMREF,
        Georef = GEOREF
    }
}
