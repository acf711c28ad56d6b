/*
 * Builds the view model for one Forge config category, with title and description translated from
 * keys built on the category name. Items are the category's entries that have a matching info.
 * They follow the order of the supplied infos, and infos with no matching entry are dropped.
 */
using RenroLor.lang;
using RenroLor.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenroLor.ViewModels
{
    public class VelroraConfigCategoryViewModel : ViewModelBase
    {
        public ObservableCollection<VelroraConfigItemViewModel> Items
        {
            get { return items; }
            set
            {
                if(items != value)
                {
                    items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                if(name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Id { get; private set; }

        public string Description
        {
            get { return description; }
            set
            {
                if(description != value)
                {
                    description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }





        private ObservableCollection<VelroraConfigItemViewModel> items;
        private string name;
        private string description;

        public VelroraConfigCategoryViewModel(ForgeConfigCategory category, IEnumerable<VelroraConfigItemInfo> itemInfos)
        {
            Id = category.Name;
            Name = Translate.GetTranslation("configs.velrora.categories." + category.Name + ".title");
            var descKey = "configs.velrora.categories." + category.Name + ".description";
            Description = Translate.GetTranslation(descKey);
            // A description equal to its own key counts as untranslated and becomes null. The
            // title has no such check.
            if (Description == descKey) Description = null;
            
            Items = new ObservableCollection<VelroraConfigItemViewModel>();

            
            foreach (var itemInfo in itemInfos)
            {
                // Only the first entry with a matching name is used.
                var item = category.Items.FirstOrDefault(i => i.Name == itemInfo.ForgeName);
                if (item != null)
                {
                    Items.Add(new VelroraConfigItemViewModel(item, itemInfo));
                }
            }
        }
    }
}
