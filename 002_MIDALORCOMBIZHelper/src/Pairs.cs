namespace MIDALOR.COM.BIZHelper
{
    /// <summary>One pair of a cross join: an element of the first list (c) with one of the second (d).</summary>
    public class ConditionPatternPair<C, D>
    {
        public C c { get; set; }
        public D d { get; set; }
    }

    /// <summary>An attachment (h) paired with an attachment map entry (f).</summary>
    public class AttachmentJoin<H, F>
    {
        public H h { get; set; }
        public F f { get; set; }
    }
}
