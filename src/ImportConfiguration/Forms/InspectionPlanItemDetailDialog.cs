/*
 * Fills a details dialog that lists an inspection plan entity's attributes as key, description and
 * value rows. Initialize first adds the entity's own attributes, described through the given
 * configuration. It then adds attributes from the import entity that the entity does not already
 * have, shown in gray. Those rows take their descriptions from the import configuration's part or
 * characteristic attribute list. Initialize clears earlier rows, so one dialog can be filled again
 * for another entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
    public partial class InspectionPlanItemDetailDialog : Form
    {
        public InspectionPlanItemDetailDialog()
        {
            InitializeComponent();
        }

        public void Initialize(Rest.Configuration configuration, IInspectionPlanEntity entity, Rest.Configuration importConfiguration, Rest.InspectionPlanBase importEntity)
        {
            _ListView.Items.Clear();
            // The window title joins the localized resource title with the entity's path, for
            // example "Title: /Part1".
            Text = string.Format("{0}: {1}", ResourceHelper.Get<InspectionPlanItemDetailDialog>("$this.Text"), entity.Path);

            // Collects the keys already listed, so the import pass can skip any attribute the
            // entity itself shows.
            var attributes = new HashSet<int>();

            // Sorted by key, so rows appear in ascending key order.
            foreach (var attribute in entity.GetAllAttributes().OrderBy(att => att.Key))
            {
                attributes.Add(attribute.Key);
                _ListView.Items.Add(new ListViewItem(new[]
                                                     {
                                                         attribute.Key.ToString(System.Globalization.CultureInfo.CurrentCulture),
                                                         configuration.GetDefinition((ushort) attribute.Key).Description,
                                                         Convert.ToString(attribute.Value, System.Globalization.CultureInfo.CurrentCulture)
                                                     }));
            }

            var list = new Dictionary<int, string>();

            // A Part entity uses the import configuration's part attributes; any other type uses
            // the characteristic attributes.
            foreach (var attribute in entity.Type == Rest.InspectionPlanEntity.Part
                                          ? importConfiguration.PartAttributes
                                          : importConfiguration.CharacteristicAttributes)
            {
                // Indexer assignment means a repeated key keeps the last description instead of
                // throwing.
                list[attribute.Key] = attribute.Description;
            }

            // With no import entity, only the entity's own attributes are listed.
            if (importEntity != null)
            {
                foreach (var attribute in importEntity.Attributes.OrderBy(att => att.Key))
                {
                    if (attributes.Contains(attribute.Key)) continue;

                    string displayName;
                    // A key without a description is shown by its own number, for example "1234".
                    if (!list.TryGetValue(attribute.Key, out displayName)) displayName = attribute.Key.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    var item = new ListViewItem(new[]
                                                {
                                                    attribute.Key.ToString(System.Globalization.CultureInfo.CurrentCulture),
                                                    displayName,
                                                    Convert.ToString(attribute.Value, System.Globalization.CultureInfo.CurrentCulture)
                                                });

                    item.ForeColor = System.Drawing.SystemColors.GrayText;

                    _ListView.Items.Add(item);
                }
            }

            // Columns are sized to their content only after every row has been added.
            _ListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }
    }
}
