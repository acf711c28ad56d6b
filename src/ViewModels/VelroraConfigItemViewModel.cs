/*
 * Turns one Forge config entry into bindable, editable values, labelled through translation keys
 * built on the item's id. The constructor parses the raw value strings into one typed property
 * chosen by the entry's type, or into ValueListString for lists; the others keep their defaults.
 * Integer entries whose info lists allowed values also get those choices with the current one
 * selected.
 */
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using RenroLor.lang;
using RenroLor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace RenroLor.ViewModels
{
    public class VelroraConfigItemViewModel : ViewModelBase
    {
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public ForgeConfigItemType Type { get { return type; } set { if (type != value) { type = value; OnPropertyChanged("Type"); } } }

        public String ValueString
        {
            get { return valueString; }
            set
            {
                if(valueString != value)
                {
                    valueString = value;
                    OnPropertyChanged(nameof(ValueString));
                }
            }
        }
        public bool ValueBoolean
        {
            get { return valueBoolean; }
            set
            {
                if(valueBoolean != value)
                {
                    valueBoolean = value;
                    OnPropertyChanged(nameof(ValueBoolean));
                }
            }
        }
        /// <summary>
        /// Holds both Double and Integer entries; integers are stored widened to double.
        /// </summary>
        public Double ValueNumber
        {
            get { return valueNumber; }
            set
            {
                if(valueNumber != value)
                {
                    valueNumber = value;
                    OnPropertyChanged(nameof(ValueNumber));
                }
            }
        }
        public ObservableCollection<VelroraConfigStringValueViewModel> ValueListString
        {
            get { return valueListString; }
            set
            {
                if(valueListString != value)
                {
                    valueListString = value;
                    OnPropertyChanged(nameof(ValueListString));
                }
            }
        }
        public bool IsList
        {
            get { return isList; }
            set
            {
                if(isList != value)
                {
                    isList = value;
                    OnPropertyChanged(nameof(IsList));
                }
            }
        }

        public VelroraConfigValueViewModel SelectedValue
        {
            get { return selectedValue; }
            set
            {
                if(selectedValue != value)
                {
                    selectedValue = value;
                    OnPropertyChanged(nameof(SelectedValue));
                }
            }
        }





        /// <summary>
        /// ForgeName is the entry's name in the config file, while translations use the info id.
        /// MaxValue and MinValue are copied as given and are not applied here.
        /// </summary>
        public string ForgeName { get; private set; }
        public int? MaxValue { get; private set; }
        public int? MinValue { get; private set; }

        /// <summary>
        /// Stays null unless the entry is a non-list Integer whose info lists allowed values.
        /// </summary>
        public List<VelroraConfigValueViewModel> AllowedValues { get; private set; }






        private string name;
        private string description;
        private ForgeConfigItemType type;
        private String valueString;
        private bool valueBoolean;
        private double valueNumber;
        private ObservableCollection<VelroraConfigStringValueViewModel> valueListString;
        private bool isList;
        private VelroraConfigValueViewModel selectedValue;

        /// <summary>
        /// Non-list entries need at least one value string, and only the first is read. Parse
        /// failures propagate, so "yes" for a Boolean throws FormatException.
        /// </summary>
        public VelroraConfigItemViewModel(ForgeConfigItem item, VelroraConfigItemInfo itemInfo)
        {
            Name = Translate.GetTranslation("configs.velrora.items." + itemInfo.Id + ".title");
            Description = Translate.GetTranslation("configs.velrora.items." + itemInfo.Id + ".description");
            ForgeName = itemInfo.ForgeName;
            Type = item.Type;
            IsList = item.IsList;
            MaxValue = itemInfo.MaxValue;
            MinValue = itemInfo.MinValue;
            if (item.IsList)
            {
                // The list branch returns before the type switch, so a list never fills the scalar
                // values.
                ValueListString = new ObservableCollection<VelroraConfigStringValueViewModel>(item.ValueStrings.Select(v => new VelroraConfigStringValueViewModel(this) {Value = v}));
                return;
            }
            // A type outside these four cases leaves every value property at its default.
            switch (item.Type)
            {
                case ForgeConfigItemType.String:
                    ValueString = item.ValueStrings[0];
                    break;
                case ForgeConfigItemType.Boolean:
                    ValueBoolean = Boolean.Parse(item.ValueStrings[0]);
                    break;
                case ForgeConfigItemType.Double:
                    // The config file always uses a dot, whatever the machine's culture.
                    ValueNumber = Double.Parse(item.ValueStrings[0], CultureInfo.InvariantCulture);
                    break;
                case ForgeConfigItemType.Integer:
                    int i = Int32.Parse(item.ValueStrings[0]);
                    ValueNumber = i;
                    if (itemInfo.AllowedValues != null)
                    {
                        AllowedValues = itemInfo.AllowedValues.Select(v => new VelroraConfigValueViewModel(itemInfo.Id, v)).ToList();
                        // First throws when the current value is not allowed, for example 5 when
                        // only 0, 1 and 2 are listed.
                        SelectedValue = AllowedValues.First(o => o.Value == i);
                    }
                    break;
            }
        }

    }
}
