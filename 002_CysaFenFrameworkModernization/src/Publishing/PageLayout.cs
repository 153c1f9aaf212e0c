namespace CysaFen.Framework.Modernization.Publishing
{
    /// <summary>
    /// A publishing page layout's mapping: which source fields its metadata copies to which target
    /// fields, through which functions.
    /// </summary>
    internal sealed class PageLayout
    {
        public PageLayoutMetaData MetaData { get; set; }
    }

    internal sealed class PageLayoutMetaData
    {
        public MetaDataField[] Field { get; set; }
    }

    internal sealed class MetaDataField
    {
        public string Name { get; set; }
        public string TargetFieldName { get; set; }
        public string Functions { get; set; }
    }
}
