/*
 * Backs the page for a single quest. LoadState loads the quest list through a QuestsHubViewModel,
 * then reconciles each quest's completion flag with a PilotQuests table serialized to a file in
 * the app's local folder. It then selects the quest passed as the navigation parameter.
 * _questStateTable is the in-memory copy that gets written to disk. SubmitQuest logs telemetry,
 * marks the quest completed and rewrites that file.
 */
using PilotContracts.DataContracts;
using PilotsHubApp.Common;
using PilotsHubApp.DataModel;
using PilotsHubApp.ViewModel.Common;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace PilotsHubApp.ViewModel.Quests
{
    public class QuestPageViewModel : LoadingViewModel
    {
        private PilotQuest _quest;
        private QuestsHubViewModel _questsHubViewModel;
        private RelayCommand _submitQuestCommand;
        /// <summary>
        /// Starts empty; replaced by whatever is deserialized from disk, and cleared and refilled
        /// from the hub list on every sync.
        /// </summary>
        private PilotQuests _questStateTable = new PilotQuests();
        private string _questStateFullPath = string.Empty; 
        
        public QuestPageViewModel()
        {
            _questsHubViewModel = new QuestsHubViewModel();
        }

        public PilotQuest Quest
        {
            get { return _quest; }
            set { _quest = value; NotifyPropertyChanged("Quest"); }
        }

        public QuestsHubViewModel QuestsHubViewModel
        {
            get { return _questsHubViewModel; }
            set { _questsHubViewModel = value; NotifyPropertyChanged("QuestsHubViewModel"); }
        }

        /// <summary>
        /// Order matters: the hub list must be loaded before the table is seeded from it, and the
        /// path must be set before any file access.
        /// </summary>
        public async void LoadState(Object sender, LoadStateEventArgs e)
        {
            State = LoadingState.Loading;
            await QuestsHubViewModel.LoadQuestsAsync(false);
            InitQuestStateFullPath();
            InitQuestStateTable();
            await SyncQuestsStateBetweenAppAndDiskConfig();

            // Get quest from navigation parameter
            var quest = e.NavigationParameter as PilotQuest;

            // Looks the quest up by Id instead of using the navigation object, so Quest is the
            // hub-list instance whose Completed flag was merged from disk.
            Quest = _questsHubViewModel.Quests.First(x => x.Id == quest.Id);
            State = LoadingState.Complete;
        }

        public RelayCommand SubmitQuestCommand
        {
            // Created lazily on first access; the command parameter is ignored.
            get { return _submitQuestCommand ?? (_submitQuestCommand = new RelayCommand(param => SubmitQuest())); }
            set { _submitQuestCommand = value; }
        }

        internal virtual void SubmitQuest()
        {
            // Log telemetry when quest was submitted.            
            TelemetryClient.Instance.LogQuestCompletion(Quest.Id);

            // Apply quest state changes on page and persist.
            SetQuestCompleted();
			// UpdateCurrentQuest is async void, so SubmitQuest returns before the file write
			// finishes.
			UpdateCurrentQuest(Quest.Id);
        }

        private void SetQuestCompleted()
        {
            _quest.Completed = true;
            // Reassigning the same instance raises the Quest change notification, so bindings
            // re-read Completed.
            Quest = _quest;                      
        }

        private void InitQuestStateFullPath()
        {
            var storageFolder = StorageService.Instance.GetStorageLocation(StorageLocation.LocalFolder);
            _questStateFullPath = Path.Combine(storageFolder, ConfigFilesPath.QuestStateFileName);
        }

        private void InitQuestStateTable()
        {
            // Returns early if the table is already filled, so a second LoadState on this instance
            // adds no duplicates.
            if (_questStateTable.PilotQuestList.Count > 0)
            {
                return;
            }

            foreach (var quest in _questsHubViewModel.Quests)
            {
                _questStateTable.PilotQuestList.Add(quest);
            }
        }

        // Build a structure on the disk listing all the quest files as well as their completion status.
        private async Task SyncQuestsStateBetweenAppAndDiskConfig()
        {
            // The read reports false when the stream is null or reading throws; the seeded table
            // is then written out. Either way, the sync below rewrites the file from the hub list.
            bool success = await ReadCurrentQuestStates();
            if (!success)
            {
                await WriteCurrentQuestStates();
            }

            await SyncCurrentQuestStates();
        }
      
        private async Task<bool> ReadCurrentQuestStates()
        {
            bool success = false;
            try
            {
                using (var storageStream = await StorageService.Instance.OpenStreamForReadAsync(_questStateFullPath))
                {
					if (storageStream != null) 
					{
						DataContractSerializer serializer = new DataContractSerializer(typeof(PilotQuests));
						// Replaces the seeded table with the stored one.
						_questStateTable = (PilotQuests)serializer.ReadObject(storageStream);

						// With no quests loaded, the stored quests become the hub list. Otherwise
						// only Completed is copied onto quests with matching Ids, and stored Ids
						// the hub lacks are ignored. Example: stored {1 done, 4 done} and hub
						// {1,2,3} gives quest 1 done, and 4 is dropped.
						if (!_questsHubViewModel.Quests.Any())
						{
							foreach (PilotQuest quest in _questStateTable.PilotQuestList)
							{
								_questsHubViewModel.Quests.Add(quest);
							}
						}
						else
						{
							foreach (PilotQuest quest in _questStateTable.PilotQuestList)
							{
								var questMatch = _questsHubViewModel.Quests.FirstOrDefault(x => x.Id == quest.Id);
								if (questMatch != null)
								{
									questMatch.Completed = quest.Completed;
								}
							}
						}
						success = true;
					}
				}
            }
            catch (Exception ex)
            {
                // Only the message is logged; success stays false, which triggers the initial
                // write.
                AppLogger.LogError(ex.Message);
            }

            return success;
        }

        private async Task WriteCurrentQuestStates()
        {
            try
            {
                using (var storageStream = await StorageService.Instance.OpenStreamForWriteAsync(_questStateFullPath))
                {       
                    DataContractSerializer serializer = new DataContractSerializer(typeof(PilotQuests));
                    serializer.WriteObject(storageStream, _questStateTable);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError(ex.Message);
            }
        }

        // Sync current quest states with what was persisted.
        private async Task SyncCurrentQuestStates()
        {
            try
            {
                using (var storageStream = await StorageService.Instance.OpenStreamForWriteAsync(_questStateFullPath))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(PilotQuests));                    
                    // Rebuilding from the hub list makes the file hold exactly the hub's quests,
                    // including any new ones, with the merged flags.
                    _questStateTable.PilotQuestList.Clear();
                    foreach (PilotQuest quest in _questsHubViewModel.Quests)
                    {
                        _questStateTable.PilotQuestList.Add(quest);
                    }

                    serializer.WriteObject(storageStream, _questStateTable);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError(ex.Message);
            }
        }
		
		/// <summary>
		/// Fire-and-forget wrapper that lets a synchronous caller start the persisted update.
		/// </summary>
		public async void UpdateCurrentQuest(int questId)
		{			
			await UpdateCurrentQuestStates(questId);
		}
		
		private async Task UpdateCurrentQuestStates(int questId)
        {
            try
            {
                using (var storageStream = await StorageService.Instance.OpenStreamForWriteAsync(_questStateFullPath))
                {       
                    DataContractSerializer serializer = new DataContractSerializer(typeof(PilotQuests));
					
                    // After a sync, the table and the hub list share the same quest objects, so
                    // both lines set the same flag. The whole table is then rewritten, not just
                    // this entry.
                    _questStateTable.PilotQuestList.Find(x => x.Id == questId).Completed = true;
					_questsHubViewModel.Quests.First(x => x.Id == questId).Completed = true;
					
                    serializer.WriteObject(storageStream, _questStateTable);					
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged only; in-memory flags set above stay changed even if
                // the file is not updated.
                AppLogger.LogError(ex.Message);
            }
        }
    }
}
