// Replacement for CysaFen.Core (outside code by the same maker, not served by the registry): a
// modern page that holds its sections, columns and controls in memory, as the modernization
// library drives it.
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace CysaFen.Core.Model.SharePoint
{
    public enum CanvasSectionTemplate
    {
        OneColumn,
        OneColumnFullWidth,
        TwoColumn,
        TwoColumnLeft,
        TwoColumnRight,
        ThreeColumn,
        OneColumnVerticalSection,
        TwoColumnVerticalSection,
        TwoColumnLeftVerticalSection,
        TwoColumnRightVerticalSection,
        ThreeColumnVerticalSection
    }

    /// <summary>A client-side component; Manifest is its JSON manifest.</summary>
    public sealed class PageComponent
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Manifest { get; set; } = "{}";
    }

    public interface IPage
    {
        EditorType EditorType { get; }
        List<ICanvasSection> Sections { get; }
        /// <summary>Every control of the page, section by section and column by column.</summary>
        IReadOnlyList<ICanvasControl> Controls { get; }
        /// <summary>Appends a section of the template, with its columns, to Sections.</summary>
        void AddSection(CanvasSectionTemplate template, int order);
        IPageWebPart NewWebPart(PageComponent component);
        void AddControl(ICanvasControl control, ICanvasColumn column, int order);
        string GetInlineImage(ICanvasControl? textControl, string serverRelativeUrl, PageImageOptions options);
    }

    public interface ICanvasSection
    {
        int Order { get; }
        CanvasSectionTemplate Type { get; }
        IReadOnlyList<ICanvasColumn> Columns { get; }
        /// <summary>The section's vertical column; null for a template without one.</summary>
        ICanvasColumn? VerticalSectionColumn { get; }
        int ZoneEmphasis { get; set; }
        bool Collapsible { get; set; }
        bool IsExpanded { get; set; }
        string DisplayName { get; set; }
        int HeadingLevel { get; set; }
        string IconAlignment { get; set; }
        bool ShowDividerLine { get; set; }
    }

    public interface ICanvasColumn
    {
        bool IsVerticalSectionColumn { get; }
        IReadOnlyList<ICanvasControl> Controls { get; }
    }

    public interface ICanvasControl
    {
        int Order { get; }
        ICanvasColumn? Column { get; }
        /// <summary>Takes the control out of its column and puts it in the given one, at the given order.</summary>
        void Move(ICanvasColumn column, int order);
    }

    public interface IPageWebPart : ICanvasControl
    {
        string WebPartId { get; }
        /// <summary>The properties of the component's first preconfigured entry.</summary>
        JsonElement Properties { get; }
        Guid InstanceId { get; set; }
        string DataVersion { get; set; }
    }

    public sealed class Page : IPage
    {
        public Page(EditorType editorType) => EditorType = editorType;

        public EditorType EditorType { get; }
        public List<ICanvasSection> Sections { get; } = [];
        public IReadOnlyList<ICanvasControl> Controls =>
            Sections.OrderBy(s => s.Order).SelectMany(s => s.Columns).SelectMany(c => c.Controls).ToList();

        public void AddSection(CanvasSectionTemplate template, int order) => Sections.Add(new CanvasSection(template, order));

        public IPageWebPart NewWebPart(PageComponent component)
        {
            using var manifest = JsonDocument.Parse(component.Manifest);
            var properties = manifest.RootElement.TryGetProperty("preconfiguredEntries", out var entries) &&
                             entries.GetArrayLength() > 0 && entries[0].TryGetProperty("properties", out var value)
                ? value.Clone()
                : default;
            return new PageWebPart(component.Id, properties);
        }

        public void AddControl(ICanvasControl control, ICanvasColumn column, int order) => control.Move(column, order);

        /// <summary>
        /// The CK5 inline-image markup for an image file (textControl, the text part it goes in,
        /// changes nothing in it): a div.imagePlugin whose data attributes carry the options. An
        /// image without a width percentage spans the full width (100).
        /// </summary>
        public string GetInlineImage(ICanvasControl? textControl, string serverRelativeUrl, PageImageOptions options)
        {
            static string Size(int? value) => value.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            return $"<div class=\"imagePlugin\" data-imageurl=\"{WebUtility.HtmlEncode(serverRelativeUrl)}\" data-uploading=\"0\" " +
                   $"data-alignment=\"{options.Alignment}\" data-width=\"{Size(options.Width)}\" data-height=\"{Size(options.Height)}\" " +
                   $"data-widthpercentage=\"{Size(options.WidthPercentage ?? 100)}\"></div>";
        }
    }

    internal sealed class CanvasSection : ICanvasSection
    {
        internal CanvasSection(CanvasSectionTemplate type, int order)
        {
            Type = type;
            Order = order;
            var name = type.ToString();
            var count = name.StartsWith("Three", StringComparison.Ordinal) ? 3 : name.StartsWith("Two", StringComparison.Ordinal) ? 2 : 1;
            var columns = Enumerable.Range(0, count).Select(_ => (ICanvasColumn)new CanvasColumn(false)).ToList();
            if (name.EndsWith("VerticalSection", StringComparison.Ordinal))
                columns.Add(VerticalSectionColumn = new CanvasColumn(true));
            Columns = columns;
        }

        public int Order { get; }
        public CanvasSectionTemplate Type { get; }
        public IReadOnlyList<ICanvasColumn> Columns { get; }
        public ICanvasColumn? VerticalSectionColumn { get; }
        public int ZoneEmphasis { get; set; }
        public bool Collapsible { get; set; }
        public bool IsExpanded { get; set; }
        public string DisplayName { get; set; } = "";
        public int HeadingLevel { get; set; }
        public string IconAlignment { get; set; } = "";
        public bool ShowDividerLine { get; set; }
    }

    internal sealed class CanvasColumn(bool isVertical) : ICanvasColumn
    {
        internal List<ICanvasControl> Items { get; } = [];

        public bool IsVerticalSectionColumn => isVertical;
        public IReadOnlyList<ICanvasControl> Controls => Items;
    }

    internal sealed class PageWebPart(string webPartId, JsonElement properties) : IPageWebPart
    {
        public string WebPartId => webPartId;
        public JsonElement Properties => properties;
        public Guid InstanceId { get; set; }
        public string DataVersion { get; set; } = "";
        public int Order { get; private set; }
        public ICanvasColumn? Column { get; private set; }

        public void Move(ICanvasColumn column, int order)
        {
            (Column as CanvasColumn)?.Items.Remove(this);
            Column = column;
            Order = order;
            ((CanvasColumn)column).Items.Add(this);
        }
    }
}
