using Prism.Mvvm;

namespace RendaTor.Support.BeamConfiguration.ViewModels
{
    /// <summary>
    /// Base for page and dialog view models: a bindable Title.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
    }
}
