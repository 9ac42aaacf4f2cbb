/*
 * Holds the groups offered after login and the one chosen; Login fills both, while the token store
 * and the uploader read the chosen group's OwnerId and Name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// The user's working groups and the one chosen; measurements belong to its owner.
    /// </summary>
    public class WorkingGroupViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<WorkingGroup> workingGroups = new ObservableCollection<WorkingGroup>();
        private WorkingGroup selectedWorkingGroup;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<WorkingGroup> WorkingGroups
        {
            get => workingGroups;
            set { workingGroups = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WorkingGroups))); }
        }

        public WorkingGroup SelectedWorkingGroup
        {
            get => selectedWorkingGroup;
            set { selectedWorkingGroup = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedWorkingGroup))); }
        }
    }

    public class WorkingGroup
    {
        /// <summary>
        /// Null when the group has no owner id; the uploader then sends a null ownerId and
        /// LoadTokenData restores no group.
        /// </summary>
        public Guid? OwnerId { get; set; }

        public string Name { get; set; }
    }
}
