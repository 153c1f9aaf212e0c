/*
 * Places one sidebar web part in a page's vertical section column, creating that column if the
 * page has none. Ensure finds existing sidebars by component id and controlKind property. It moves
 * a single existing sidebar into the vertical column, or builds a new component whose manifest
 * embeds those properties and appends it after the column's last control. EnsureVerticalColumn
 * reuses any vertical column it finds. Otherwise it replaces the first non-full-width section with
 * its vertical-section counterpart and moves its controls across, or appends a new one-column
 * vertical section when no such section exists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CysaFen.Core.Model.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CysaFen.Framework.Modernization.Publishing
{
    internal static class EnterpriseWikiSidebar
    {
        internal const string ComponentId = "2b190945-b52f-4130-9deb-6d949f08660c";
        internal const string ControlKind = "publishing.enterpriseWikiSidebar";

        internal static void Ensure(IPage page)
        {
            var existing = page.Controls.OfType<IPageWebPart>().Where(IsSidebar).ToList();
            // More than one match throws before the page is changed, so the method does not pick a
            // sidebar to keep.
            if (existing.Count > 1)
            {
                throw new InvalidOperationException("The target page already contains multiple Enterprise Wiki sidebars.");
            }

            var verticalColumn = EnsureVerticalColumn(page);
            // The new position is one past the highest existing Order, so controls at orders 1 and
            // 3 give 4, and an empty column starts at 1.
            var order = verticalColumn.Controls.Count == 0 ? 1 : verticalColumn.Controls.Max(c => c.Order) + 1;
            if (existing.Count == 1)
            {
                // A sidebar already in the vertical column stays where it is; the computed order
                // is used only when the sidebar is moved.
                if (existing[0].Column != verticalColumn)
                {
                    existing[0].Move(verticalColumn, order);
                }
                return;
            }

            var properties = new JObject
            {
                ["controlKind"] = ControlKind,
                ["contractVersion"] = 1,
                ["settings"] = new JObject
                {
                    ["showRating"] = true,
                    ["showCategories"] = true
                }
            };
            // The manifest is serialized as compact JSON, and its preconfigured entry carries the
            // controlKind that IsSidebar later checks to recognise this part.
            var component = new PageComponent
            {
                Id = ComponentId,
                Name = "Modernized control host",
                Manifest = new JObject
                {
                    ["preconfiguredEntries"] = new JArray(new JObject
                    {
                        ["title"] = new JObject { ["default"] = "Enterprise Wiki sidebar" },
                        ["properties"] = properties
                    })
                }.ToString(Formatting.None)
            };
            var newPart = page.NewWebPart(component);
            newPart.InstanceId = Guid.NewGuid();
            newPart.DataVersion = "1.0";
            page.AddControl(newPart, verticalColumn, order);
        }

        internal static bool IsSidebar(IPageWebPart part)
        {
            // The component id is compared case-insensitively, but controlKind must match exactly,
            // and properties that are not a JSON object never count as a sidebar.
            if (!string.Equals(part.WebPartId, ComponentId, StringComparison.OrdinalIgnoreCase)) return false;
            return part.Properties.ValueKind == System.Text.Json.JsonValueKind.Object &&
                   part.Properties.TryGetProperty("controlKind", out var kind) &&
                   kind.GetString() == ControlKind;
        }

        private static ICanvasColumn EnsureVerticalColumn(IPage page)
        {
            var existingVertical = page.Sections.SelectMany(s => s.Columns).FirstOrDefault(c => c.IsVerticalSectionColumn);
            if (existingVertical != null) return existingVertical;

            // Sections are scanned by Order, and full-width sections are skipped because they have
            // no vertical-section variant in GetVerticalTemplate.
            var anchor = page.Sections.OrderBy(s => s.Order).FirstOrDefault(s => s.Type != CanvasSectionTemplate.OneColumnFullWidth);
            if (anchor == null)
            {
                // With no usable section, a vertical section goes after the highest order, and the
                // code takes the last entry of Sections as the one just added.
                var order = page.Sections.Count == 0 ? 1 : page.Sections.Max(s => s.Order) + 1;
                page.AddSection(CanvasSectionTemplate.OneColumnVerticalSection, order);
                return page.Sections.Last().VerticalSectionColumn;
            }

            var template = GetVerticalTemplate(anchor.Type);
            // The replacement takes the anchor's order and copies its display settings so the
            // section keeps its position and appearance.
            page.AddSection(template, anchor.Order);
            var newSection = page.Sections.Last();
            newSection.ZoneEmphasis = anchor.ZoneEmphasis;
            newSection.Collapsible = anchor.Collapsible;
            newSection.IsExpanded = anchor.IsExpanded;
            newSection.DisplayName = anchor.DisplayName;
            newSection.HeadingLevel = anchor.HeadingLevel;
            newSection.IconAlignment = anchor.IconAlignment;
            newSection.ShowDividerLine = anchor.ShowDividerLine;
            var targetColumns = newSection.Columns.Where(c => !c.IsVerticalSectionColumn).ToList();
            // Controls are moved by column index, so the anchor and the new non-vertical columns
            // must have the same count.
            if (anchor.Columns.Count != targetColumns.Count)
            {
                throw new InvalidOperationException("Cannot add the Enterprise Wiki sidebar without changing the existing column layout.");
            }
            for (var index = 0; index < anchor.Columns.Count; index++)
            {
                // A copy of the list is iterated so the loop is unaffected if Move changes the
                // source column's collection.
                foreach (var control in anchor.Columns[index].Controls.ToList())
                {
                    control.Move(targetColumns[index], control.Order);
                }
            }
            page.Sections.Remove(anchor);
            return newSection.VerticalSectionColumn;
        }

        internal static CanvasSectionTemplate GetVerticalTemplate(CanvasSectionTemplate template)
        {
            // Only these five layouts have vertical variants; any other template, including the
            // full-width one, throws.
            switch (template)
            {
                case CanvasSectionTemplate.OneColumn: return CanvasSectionTemplate.OneColumnVerticalSection;
                case CanvasSectionTemplate.TwoColumn: return CanvasSectionTemplate.TwoColumnVerticalSection;
                case CanvasSectionTemplate.TwoColumnLeft: return CanvasSectionTemplate.TwoColumnLeftVerticalSection;
                case CanvasSectionTemplate.TwoColumnRight: return CanvasSectionTemplate.TwoColumnRightVerticalSection;
                case CanvasSectionTemplate.ThreeColumn: return CanvasSectionTemplate.ThreeColumnVerticalSection;
                default: throw new InvalidOperationException($"The layout '{template}' cannot be converted to an Enterprise Wiki sidebar layout.");
            }
        }
    }
}
