namespace CyvaVel.WcfServer
{
    /// <summary>
    /// Field type codes (ptyeId) as UpdateCooItem reads them.
    /// </summary>
    public enum PageTypeType
    {
        boolean = 1,
        intt = 2,
        slider = 3,
        num = 4,
        txt = 5,
        dt = 6,
        wikiTxt = 7,
        media = 10,
        user = 12,
        select = 13,
        joinMulti = 14,
        tag = 17,
        parent = 18,
        dTag = 19,
        gTag = 20,
        vip = 21
    }

    /// <summary>
    /// Date grouping of a GroupCondition.
    /// </summary>
    public enum Format
    {
        none = 0,
        Year,
        Season,
        Month,
        Week,
        Day
    }
}
