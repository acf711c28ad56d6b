using RenroLor.lang;
using RenroLor.Models;

namespace RenroLor.ViewModels
{
    public class VelroraConfigValueViewModel : ViewModelBase
    {
        public int Value { get { return value; } set { if (this.value != value) { this.value = value; OnPropertyChanged("Value"); } } }
        public string Text { get { return text; } set { if (text != value) { text = value; OnPropertyChanged("Text"); } } }





        private int value;
        private string text;

        /// <summary>
        /// The label is translated per item. Item "x" with value text "low" uses the key
        /// configs.velrora.items.x.values.low.
        /// </summary>
        public VelroraConfigValueViewModel(string itemId, VelroraConfigValue valueInfo)
        {
            Value = valueInfo.Value;
            Text = Translate.GetTranslation("configs.velrora.items." + itemId + ".values." + valueInfo.Text);
        }

        
    }
}
