/*
 * Builds an editable view of a ForgeConfig, grouped by the categories named in the meta
 * description, and writes the edited values back into the same config object. The constructor
 * keeps only meta groups whose category name matches a config category. CommitChanges then finds
 * each config category and item again by name and replaces its string values with ones formatted
 * from the edited item. Validate lists out-of-range number items up front, so a caller can report
 * them before CommitChanges. CommitChanges throws on the first such item, after earlier items have
 * already been written.
 */
using RenroLor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
namespace RenroLor.ViewModels
{
    public class VelroraConfigViewModel : ViewModelBase
    {
        ObservableCollection<VelroraConfigCategoryViewModel> categories;

        public ObservableCollection<VelroraConfigCategoryViewModel> Categories 
        {
            get { return categories; }
            set 
            {
                if (categories != value)
                {
                    categories = value;
                    OnPropertyChanged();
                }
            }
        }

        ForgeConfig config;

        public VelroraConfigViewModel(ForgeConfig config, VelroraConfigMeta meta)
        {
            this.config = config;
            // Groups keep the order in which each category first appears in the meta list; a group
            // with no matching config category is dropped without error.
            var metaCategories = meta.Configs.GroupBy(o => o.Category);
            Categories = new ObservableCollection<VelroraConfigCategoryViewModel>();
            foreach (var group in metaCategories)
            {
                var configCategory = config.Categories.FirstOrDefault(c => c.Name == group.Key);
                if (configCategory != null)
                {
                    Categories.Add(new VelroraConfigCategoryViewModel(configCategory, group));
                }
            }
        }

        /// <summary>
        /// The names of the number items that ValidateNumber would refuse in CommitChanges.
        /// </summary>
        public List<string> Validate()
        {
            return Categories.SelectMany(c => c.Items)
                .Where(i => !i.IsList && (i.Type == ForgeConfigItemType.Double || (i.Type == ForgeConfigItemType.Integer && i.AllowedValues == null)))
                .Where(i => i.ValueNumber < i.MinValue || i.ValueNumber > i.MaxValue)
                .Select(i => i.Name).ToList();
        }

        public ForgeConfig CommitChanges()
        {
            foreach (var category in Categories)
            {
                // Single throws if no category or more than one carries the name, and the item
                // lookup below behaves the same way.
                var configCategory = config.Categories.Single(o => o.Name == category.Id);
                foreach (var item in category.Items)
                {
                    var configItem = configCategory.Items.Single(o => o.Name == item.ForgeName);
                    if (configItem.IsList)
                    {
                        // List items take every entry's Value in order, whatever their Type, and
                        // skip the switch.
                        configItem.ValueStrings = item.ValueListString.Select(i => i.Value).ToList();
                        continue;
                    }
                    switch(item.Type)
                    {
                        case ForgeConfigItemType.String:
                            configItem.ValueStrings = new List<string>() { item.ValueString };
                            break;
                        case ForgeConfigItemType.Boolean:
                            // Booleans are written as lowercase "true" or "false".
                            configItem.ValueStrings = new List<string>() { item.ValueBoolean ? "true" : "false" };
                            break;
                        case ForgeConfigItemType.Double:
                            ValidateNumber(item);
                            // Invariant culture keeps a dot as the decimal separator, so 1.5 is
                            // written "1.5" even under a locale that uses commas.
                            configItem.ValueStrings = new List<string>() { item.ValueNumber.ToString(CultureInfo.InvariantCulture) };
                            break;
                        case ForgeConfigItemType.Integer:
                            if (item.AllowedValues != null)
                            {
                                // Items with a fixed set of allowed values write the selected
                                // value and skip the range check.
                                configItem.ValueStrings = new List<string>() { item.SelectedValue.Value.ToString() };
                            }
                            else
                            {
                                ValidateNumber(item);
                                // The cast truncates toward zero, so 2.9 is written as "2"; the
                                // range check above ran on the unrounded value.
                                configItem.ValueStrings = new List<string>() { ((int)item.ValueNumber).ToString() };
                            }
                            break;
                    }
                }
            }

            return config;
        }

        void ValidateNumber(VelroraConfigItemViewModel item)
        {
            // Each bound is optional, and a missing MinValue or MaxValue leaves that side open.
            if (item.MinValue.HasValue) 
            {
                if (item.ValueNumber < item.MinValue.Value)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            if (item.MaxValue.HasValue)
            {
                if (item.ValueNumber > item.MaxValue.Value)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
