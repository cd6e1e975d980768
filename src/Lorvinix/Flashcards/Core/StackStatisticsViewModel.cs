/*
 * Loads one stack and its memorization statistics, then turns them into display strings for a
 * statistics screen. Init loads the stack and runs SetupStatisticsAsync on a pool thread, which
 * fetches the statistics and derives an estimated time to mastery. It then subscribes to section
 * changes and raises change notifications for the computed properties. Each statistics string
 * reads m_memoryStatistics when asked and returns an empty string while it is null, so bindings
 * made before loading finishes show blanks. One cancellation source, shared by Init and
 * CancelStackStatisticsLoad, lets the screen abandon a load in progress.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Libronix.DigitalLibrary.Documents.MemorizationUtility;
using Libronix.Utility.Logging;
using Lorvinix.Flashcards.Models;
using MvvmCross.Core.ViewModels;

namespace Lorvinix.Flashcards.Core
{
    /// <summary>
    /// Stack Statistics View Model
    /// </summary>
    public class StackStatisticsViewModel : MvxViewModel
    {
        private readonly IStackManager m_stackManager;
        /// <summary>
        /// Created once and never replaced; once cancelled, any load that uses its token is
        /// cancelled too.
        /// </summary>
        private readonly CancellationTokenSource m_cancellationTokenSource;
        private static readonly Logger Log = LogManager.GetLogger("StackStatisticsViewModel");

        #region Constructors

        public StackStatisticsViewModel(IStackManager stackManager)
        {
            m_stackManager = stackManager;
            m_cancellationTokenSource = new CancellationTokenSource();
        }

        #endregion

        #region Bound Properties

        public static string IsLoadedProperty = "IsLoaded";
        /// <summary>
        /// Set only by CancelStackStatisticsLoad; nothing in this class reads it.
        /// </summary>
        public bool Cancelled
        {
            get; set;
        }

        bool m_isLoaded;
        public bool IsLoaded
        {
            get { return m_isLoaded; }
            private set
            {
                if (m_isLoaded != value)
                {
                    m_isLoaded = value;
                    RaisePropertyChanged(() => IsLoaded);
                }
            }
        }

        public string NoStatsLabel
        {
            get { return "You haven't drilled this stack enough to produce meaningful statistics yet."; }
        }

        public string CardsLabel
        {
            get { return "Cards"; }
        }

        public string LearnedLabel
        {
            get { return "Learned"; }
        }

        public string ToGoLabel
        {
            get { return "To Go"; }
        }

        public string EstimatedTimeLabel
        {
            get { return "Estimated time to completion."; }
        }

        public string DaysLabel
        {
            get { return "DAYS"; }
        }

        public string HoursLabel
        {
            get { return "HOURS"; }
        }

        public string MinutesLabel
        {
            get { return "MINUTES"; }
        }

        public string SecondsLabel
        {
            get { return "SECONDS"; }
        }

        public string ResetButtonText
        {
            get { return "Reset Statistics"; }
        }

        public string AllStatistics
        {
            // Joins the four bullet lines with newlines; before statistics load, each part is
            // empty and only the separators remain.
            get { return PercentComplete + "\n" + DrillDateInfo + "\n" + SessionsInfo + "\n" + CardsViewedInfo; }
        }

        public string PercentComplete
        {
            get
            {
                if (m_memoryStatistics == null) { return "";}
                // PercentComplete is a fraction, so P2 shows 0.25 as 25.00 with a percent sign
                // placed by the current culture.
                return string.Format("•\t{0} Complete.", m_memoryStatistics.PercentComplete.ToString("P2"));
            }
        }

        public string DrillDateInfo
        {
            get
            {
                if (m_memoryStatistics == null) { return ""; }
                var firstSessionDate = m_memoryStatistics.FirstSessionStartDate;
                var lastSessionDate = m_memoryStatistics.LastSessionEndDate;
                var daysSinceLastDrill = DateTimeOffset.Now - lastSessionDate;
                // The start date is the abbreviated month name and the day of the month, with no
                // year.
                var startDateString = firstSessionDate.ToString("MMM") + " " + firstSessionDate.Day;
                // Days are rounded before the wording is chosen: 0.4 days gives today, 1.4 gives 1
                // day ago and 2.6 gives 3 days ago. Math.Round rounds halves to even, so 0.5 is
                // today and 1.5 is 2 days ago.
                var daysSinceLastDrillString = Math.Round(daysSinceLastDrill.TotalDays, 0).ToString();
                if (daysSinceLastDrillString.Equals("0"))
                    return string.Format("•\tFirst drilled {0}, last drilled today.", startDateString);
                if (daysSinceLastDrillString.Equals("1"))
                    return string.Format("•\tFirst drilled {0}, last drilled 1 day ago.", startDateString);

                return string.Format("•\tFirst drilled {0}, last drilled {1} days ago.", startDateString, daysSinceLastDrillString);
            }
        }

        public string SessionsInfo
        {
            get
            {
                if (m_memoryStatistics == null) { return ""; }
                var totalSessionTime = m_memoryStatistics.TotalSessionTime;
                var totalSessionCount = m_memoryStatistics.SessionCount;
                // This is integer tick division: 10 minutes over 3 sessions averages 3m 20s, with
                // the remainder dropped. Zero sessions gives zero instead of dividing.
                var sessionAverage = totalSessionCount == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(totalSessionTime.Ticks/totalSessionCount);

                return string.Format("•\t{0} over {1} sessions averaging {2} each.", ConvertTimeSpanToString(totalSessionTime), totalSessionCount,
                    ConvertTimeSpanToString(sessionAverage));
            }
        }

        public string CardsViewedInfo
        {
            get
            {
                if (m_memoryStatistics == null) { return ""; }
                var viewAverage = m_memoryStatistics.TotalEntryViews == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(m_memoryStatistics.TotalSessionTime.Ticks/m_memoryStatistics.TotalEntryViews);
                // Both counts are integers, so 25 views over 4 sessions reports about 6 per
                // session; the time per card divides the whole session time by the total views.
                var viewsPerSession = m_memoryStatistics.SessionCount != 0 ? m_memoryStatistics.TotalEntryViews/m_memoryStatistics.SessionCount : 0;
                return string.Format("•\t{0} cards viewed (about {1} per session and {2} each)",
                    m_memoryStatistics.TotalEntryViews, viewsPerSession, ConvertTimeSpanToString(viewAverage));
            }
        }
        #endregion

        public string EntryCount
        {
            get
            {
                if (m_memoryStatistics == null)
                    return "";
                // D2 pads to at least two digits: 7 becomes 07 and 123 stays 123.
                return string.Format("{0:D2}", m_memoryStatistics.EntryCount);
            }
        }

        public bool HasEntriesMemorized
        {
            get 
            {
                // False both before loading and when no entry is memorized.
                return m_memoryStatistics != null && m_memoryStatistics.EntriesMemorized > 0;
            }
        }

        public string EntriesMemorized
        {
            get 
            {
                if (m_memoryStatistics == null)
                    return "";
                return string.Format("{0:D2}", m_memoryStatistics.EntriesMemorized); 
            }
        }

        public string EntriesNotMemorized
        {
            get
            {
                if (m_memoryStatistics == null)
                    return "";
                return string.Format("{0:D2}", m_memoryStatistics.EntriesUnmemorized);
            }
        }

        #region TimeToMastery Bound Properties

        /// <summary>
        /// Written by SetupStatisticsAsync; it stays zero until then, so the four parts below read
        /// 00.
        /// </summary>
        private TimeSpan m_estimatedTimeToMastery;
        public TimeSpan EstimatedTimeToMastery 
        { 
            get { return m_estimatedTimeToMastery; } 
        }

        /// <summary>
        /// The four parts are TimeSpan components, not totals: 30 hours shows as 01 days and 06
        /// hours.
        /// </summary>
        public string EstimatedDays
        {
            get
            {
                return string.Format("{0:D2}", m_estimatedTimeToMastery.Days);
            }
        }

        public string EstimatedHours
        {
            get
            {
                return string.Format("{0:D2}", m_estimatedTimeToMastery.Hours);
            }
        }

        public string EstimatedMinutes
        {
            get
            {
                return string.Format("{0:D2}", m_estimatedTimeToMastery.Minutes);
            }
        }

        public string EstimatedSeconds
        {
            get
            {
                return string.Format("{0:D2}", m_estimatedTimeToMastery.Seconds);
            }
        }

        #endregion

        public string Title
        {
            get
            {
                // We must wrap this in a null check, because there
                // is a race condition that we don't want to fix
                // since these features will soon all change
                if (m_stack != null)
                    return m_stack.Info.Title;
                return "";
            }
        }

        public string EnabledSectionsText
        {
            get
            {
                // Returns null rather than an empty string before the stack loads.
                if (m_stack == null)
                {
                    return null;
                }
                var sections = m_stack.GetSections();
                var enabledCount = sections.Count(x => x.IsEnabled);
                // Counts the enabled sections against all of them, for example (3 of 5).
                return string.Format("({0} of {1})", enabledCount, sections.Count);
            }
        }

        public string EnabledSectionsTitle
        {
            get
            {
                return "Sections to Memorize";
            }
        }

        public ICommand EnabledSectionsSelectedCommand
        {
            get
            {
                // Created on first use and cached, so every get returns the same command.
                return m_enabledSectionsSelectedCommand ?? (m_enabledSectionsSelectedCommand = new MvxCommand(EnabledSectionsSelected));
            }
        }

        Stack m_stack;
        MemorizationStatistics m_memoryStatistics;
        MvxCommand m_enabledSectionsSelectedCommand;

        #region Methods

        public async void Init(string stackId)
        {
            // A null id throws before any loading starts.
            if(stackId == null)
            {
                throw new ArgumentNullException("stackId");
            }
            try
            {
                var token = m_cancellationTokenSource.Token;
                // Order matters here. Statistics load after the stack, the section-change handler
                // is attached only once the stack exists, and IsLoaded is set before the computed
                // properties are announced again.
                m_stack = await m_stackManager.LoadStackAsync(stackId, token);
                await SetupStatisticsAsync(stackId, token);
                m_stack.EnabledSectionsChanged += OnEnabledSectionsChanged;
                IsLoaded = true;
                RaiseChangesOnAllProperties();
            }
            catch(OperationCanceledException)
            {
                // Cancellation ends loading quietly: IsLoaded stays false and no property
                // notifications are raised. Other exceptions are not caught here.
                Log.Debug("StackStatistics Loading Cancelled");
            }
        }

        private void OnEnabledSectionsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => EnabledSectionsText);
        }

        public Task SetupStatisticsAsync(string stackId, CancellationToken ct)
        {
            // Runs on the thread pool and assigns m_memoryStatistics and m_estimatedTimeToMastery
            // there; Init and ResetStatistics raise notifications only after the task completes.
            return Task.Run(() =>
            {
                if(ct.IsCancellationRequested)
                {
                    Log.Debug("SetupStatisticsAsync was cancelled before it got started.");
                    // The token is checked before and after the fetch; a thrown
                    // OperationCanceledException comes out when the task is awaited and is caught
                    // in Init.
                    ct.ThrowIfCancellationRequested();
                }

                m_memoryStatistics = m_stackManager.GetMemoryStatistics(stackId);
                // The estimate scales the session time spent so far by the ratio of work left to
                // work done. For example, 2 hours spent at 25 percent complete gives 2 × (4 − 1) =
                // 6 hours left, and at 100 percent it gives zero.
                m_estimatedTimeToMastery = TimeSpan.FromTicks((long)(m_memoryStatistics.TotalSessionTime.Ticks * ((1d / m_memoryStatistics.PercentComplete) - 1d)));

                if(ct.IsCancellationRequested)
                {
                    Log.Debug("SetupStatisticsAsync Cancelled");
                    ct.ThrowIfCancellationRequested();
                }
            });
        }

        public void CancelStackStatisticsLoad()
        {
            Cancelled = true;
            // Cancels the shared source; a load already past its last check still finishes,
            // subscribes and sets IsLoaded.
            m_cancellationTokenSource.Cancel();
        }

        private void EnabledSectionsSelected()
        {
            // Opens the sections screen for this stack, which requires the stack to have loaded.
            ShowViewModel<SectionsViewModel>(new { stackId = m_stack.Info.StackId });
        }

        public void ResetStatistics()
        {
            // Resets the stored statistics, then reloads them synchronously with no cancellation.
            // The fields are therefore replaced before EntriesMemorized is set to zero on the
            // reloaded object and the properties are announced again.
            m_stackManager.ResetMemoryStatistics(m_stack.Info.StackId);
            SetupStatisticsAsync(m_stack.Info.StackId, CancellationToken.None).Wait();
            m_memoryStatistics.EntriesMemorized = 0;
            RaiseChangesOnAllProperties();
        }

        private void RaiseChangesOnAllProperties()
        {
            // Notifies the properties derived from the stack and the statistics; IsLoaded and the
            // fixed labels are not included.
            RaisePropertyChanged(() => EntryCount);
            RaisePropertyChanged(() => EntriesMemorized);
            RaisePropertyChanged(() => EntriesNotMemorized);
            RaisePropertyChanged(() => EstimatedDays);
            RaisePropertyChanged(() => EstimatedHours);
            RaisePropertyChanged(() => EstimatedMinutes);
            RaisePropertyChanged(() => EstimatedSeconds);
            RaisePropertyChanged(() => AllStatistics);
            RaisePropertyChanged(() => PercentComplete);
            RaisePropertyChanged(() => DrillDateInfo);
            RaisePropertyChanged(() => SessionsInfo);
            RaisePropertyChanged(() => CardsViewedInfo);
            RaisePropertyChanged(() => EnabledSectionsText);
            RaisePropertyChanged(() => Title);
        }

        /// <summary>
        /// Shows units from the largest nonzero one down: 1 day 2 hours gives 1d 2h 0m 0s, 62
        /// minutes gives 1h 2m 0s, and 800 ms gives 0s because milliseconds are dropped.
        /// </summary>
        private string ConvertTimeSpanToString(TimeSpan timeSpan)
        {
            string timeSummary;
            if (timeSpan.Days > 0)
            {
                timeSummary = string.Format("{0}d {1}h {2}m {3}s", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);    
            }
            else if (timeSpan.Hours > 0)
            {
                timeSummary = string.Format("{0}h {1}m {2}s", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);    
            }
            else if (timeSpan.Minutes > 0)
            {
                timeSummary = string.Format("{0}m {1}s", timeSpan.Minutes, timeSpan.Seconds);    
            }
            else
            {
                timeSummary = string.Format("{0}s", timeSpan.Seconds);
            }

            return timeSummary;
        }
        #endregion
    }
}
