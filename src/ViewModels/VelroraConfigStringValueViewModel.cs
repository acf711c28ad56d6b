/*
 * A single string in a config item's value list; it keeps its parent so Remove can take it out of
 * parent.ValueListString.
 */
namespace RenroLor.ViewModels
{
    /// <summary>
    /// One entry of a list item's values.
    /// </summary>
    public class VelroraConfigStringValueViewModel : ViewModelBase
    {
        /// <summary>
        /// Raises PropertyChanged only on a real change.
        /// </summary>
        public string Value { get { return value; } set { if (this.value != value) { this.value = value; OnPropertyChanged("Value"); } } }

        private string value;
        private VelroraConfigItemViewModel parent;

        public VelroraConfigStringValueViewModel(VelroraConfigItemViewModel parent)
        {
            this.parent = parent;
        }

        public void Remove()
        {
            parent.ValueListString.Remove(this);
        }
    }
}
