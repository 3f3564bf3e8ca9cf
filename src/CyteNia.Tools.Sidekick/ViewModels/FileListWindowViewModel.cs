using System.Collections.ObjectModel;

namespace CyteNia.Tools.Sidekick.ViewModels
{
    /// <summary>
    /// Data context of the files list window; Files is bound to its list.
    /// </summary>
    public class FileListWindowViewModel
    {
        public ObservableCollection<FileViewModel> Files { get; } = new ObservableCollection<FileViewModel>();
    }
}
