/*
 * Runs a dialog that creates or edits one Filter. The constructor loads the filter's values into
 * pick lists and edit fields, the bound properties track the user's edits, and the OK command
 * writes them back. The selected filter type decides which input group is visible and which field
 * AcceptOperation checks. For that reason, every setter feeding that check also raises
 * AcceptOperation and asks the OK command to re-query it. OK and Cancel both set Result before
 * raising the close signal, but only OK changes the filter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels
{
    /// <summary>
    /// Edit state lives in the backing fields below. The filter object itself stays untouched until
    /// OkPressed copies the fields into it.
    /// </summary>
    public class FilterWindowVM : CobViewModel
    {
        /// <summary>
        /// Captions come from this translator by numeric key; the same instance backs the string
        /// indexer used by bindings.
        /// </summary>
        private readonly Translator _translator = Translator.Instance;

        private CobListItem selectedBehavior;
        private CobListItem selectedFilterType;
        private string mask;
        private double? size;
        private DateTimeOffset? timeStamp;
        private CobListItem selectedSpecialDate;

        /// <summary>
        /// This is either the caller's filter or a fresh one. OkPressed changes it in place, so
        /// when editing, the caller's own object is updated as well as the returned clone.
        /// </summary>
        private readonly Filter currentFilter;

        /// <summary>
        /// A null filter means create mode. The three lists must be filled before the selection
        /// lookups below, because those lookups search them and fall back to null when nothing
        /// matches.
        /// </summary>
        public FilterWindowVM(Filter filter)
        {
            if (filter == null)
            {
                currentFilter = new Filter();

                IsCreating = true;
            }
            else
            {
                currentFilter = filter;

                IsCreating = false;
            }

            PopulateBehaviors();

            PopulateFilterTypes();

            PopulateSpecialDates();

            // For example, a filter with Affinity Exclude selects the second Behaviors item. If no
            // item matches, the selection stays null and OkPressed later falls back to Exclude.
            SelectedBehavior = Behaviors.Where(x => (FilterAffinity?) x.GenericValue == currentFilter.Affinity).FirstOrDefault();

            SelectedFilterType = FilterTypes.Where(x => (FilterType?)x.GenericValue == currentFilter.FilterKind).FirstOrDefault();

            // This runs before TimeStamp is restored from the filter because this setter
            // overwrites TimeStamp. Running it afterwards would discard the stored date.
            SelectedSpecialDate = SpecialDates.Where(x => (DateTime?)x.GenericValue == currentFilter.TimeStamp).FirstOrDefault();

            // A null or non-preset stored date matches no item, so the custom entry is chosen and
            // its setter sets TimeStamp to today.
            if (SelectedSpecialDate == null)
            {
                SelectedSpecialDate = SpecialDates.Where(x => (DateTime?)x.GenericValue == Constants.CustomDate).FirstOrDefault();
            }

            Mask = currentFilter.Mask;

            Size = currentFilter.Size;

            // Keeping the stored ticks with a zero offset preserves the wall-clock value, and
            // OkPressed reads .DateTime back, so an unchanged date round-trips to the same ticks.
            // A null stored date leaves the today value from the custom selection.
            if (currentFilter.TimeStamp != null) { TimeStamp = new DateTimeOffset(currentFilter.TimeStamp.Value.Ticks, TimeSpan.Zero); }

            // The commands are created only after the setters above have run. Their earlier
            // OnRaiseCanExecuteChanged calls therefore see a null CmdOK and are skipped by the
            // null-conditional.
            CmdOK = new CobRelayCommand(OkPressed, _ => AcceptOperation);

            CmdCancel = new CobRelayCommand(CancelPressed);

            CmdBrowse = new CobRelayCommandAsync(Browse);
        }

        /// <summary>
        /// Owner must be a Window for the cast. Awaiting with ConfigureAwait(true) resumes on the
        /// captured context, so setting Mask and its change notifications happen there. Only the
        /// first selected folder is used; a null or empty result leaves Mask unchanged.
        /// </summary>
        private async Task Browse(object? arg)
        {
            var results = await BrilaraDialogManager.SelectFolderDialogAsync((Window)Owner, _translator[578], null, false).ConfigureAwait(true);
            if ((results != null) && (results.Length > 0))
            {
                Mask = results[0];
            }
        }

        public bool IsCreating { get; private set; }

        /// <summary>
        /// Lets view bindings fetch translated captions by string key.
        /// </summary>
        public string this[string key]
        {
            get => _translator[key];
        }

        /// <summary>
        /// Chooses the caption from create mode versus edit mode.
        /// </summary>
        public string Title { get => IsCreating ? _translator[345] : _translator[346]; }

        #region Commands

        public ICommand CmdOK { get; private set; }
        public ICommand CmdCancel { get; private set; }
        public ICommand CmdBrowse { get; private set; }

        #endregion // Commands

        #region Setter and Getters

        public Collection<CobListItem> Behaviors { get; private set; } = [];

        public CobListItem SelectedBehavior
        {
            get => selectedBehavior;
            set { selectedBehavior = value; OnPropertyChanged(); }
        }

        public Collection<CobListItem>  FilterTypes { get; private set; } = [];

        public CobListItem SelectedFilterType
        {
            get { return selectedFilterType; }
            // Every visibility flag and AcceptOperation is derived from this selection, so all of
            // them are re-raised here and the OK button is re-evaluated.
            set
            {
                selectedFilterType = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(WholeDirectoryVisible));
                OnPropertyChanged(nameof(MaskVisible));
                OnPropertyChanged(nameof(RegExVisible));
                OnPropertyChanged(nameof(SizeVisible));
                OnPropertyChanged(nameof(TimeStampVisible));
                OnPropertyChanged(nameof(CustomDateVisible));
                OnPropertyChanged(nameof(AcceptOperation));

                ((CobRelayCommand)CmdOK)?.OnRaiseCanExecuteChanged();
            }
        }

        public bool WholeDirectoryVisible
        {
            get
            {
                // A null selection, or a GenericValue that is not a FilterType, hides this group.
                // The same holds for the other visibility flags.
                return (SelectedFilterType != null) && (SelectedFilterType.GenericValue is FilterType type) && type == FilterType.WholeDirectory;
            }
        }

        public bool MaskVisible
        {
            get
            {
                return (SelectedFilterType != null) && (SelectedFilterType.GenericValue is FilterType type) && type == FilterType.Mask;
            }
        }

        public bool RegExVisible
        {
            get
            {
                return (SelectedFilterType != null) && (SelectedFilterType.GenericValue is FilterType type) && type == FilterType.RegularExpression;
            }
        }

        public bool SizeVisible
        {
            get
            {
                // Covers the three size comparisons, which all edit the same Size field.
                return (SelectedFilterType != null) && (SelectedFilterType.GenericValue is FilterType type) && (type == FilterType.SizeEqualTo || type == FilterType.SizeSmallerThan || type == FilterType.SizeLargerThan);
            }
        }

        public bool TimeStampVisible
        {
            get
            {
                // Covers the six create and modify date comparisons, which all edit the same
                // TimeStamp field.
                return (SelectedFilterType != null) && (SelectedFilterType.GenericValue is FilterType type) && (type == FilterType.CreateDateOlderThan || type == FilterType.CreateDateNewerThan || type == FilterType.CreateDateEqualTo || type == FilterType.ModifyDateNewerThan || type == FilterType.ModifyDateOlderThan || type == FilterType.ModifyDateEqualTo);
            }
        }

        public string Mask
        {
            get => mask;
            // One text field serves the whole-directory, mask and regular-expression types; Browse
            // writes a folder path here.
            set { mask = value; OnPropertyChanged(); OnPropertyChanged(nameof(AcceptOperation)); ((CobRelayCommand)CmdOK)?.OnRaiseCanExecuteChanged(); }
        }

        public double? Size
        {
            get => size;
            // Nullable so that an empty input yields null, which AcceptOperation rejects for size
            // filters.
            set { size = value; OnPropertyChanged(); OnPropertyChanged(nameof(AcceptOperation)); ((CobRelayCommand)CmdOK)?.OnRaiseCanExecuteChanged(); }
        }

        public Collection<CobListItem> SpecialDates { get; private set; } = [];

        public CobListItem SelectedSpecialDate
        {
            get { return selectedSpecialDate; }
            // Choosing a preset writes that preset's ticks with a zero offset. Choosing custom,
            // null or an unknown value writes today's local date with the local offset. In both
            // cases OkPressed later stores the .DateTime ticks.
            set
            {
                selectedSpecialDate = value;

                if (selectedSpecialDate == null)
                {
                    TimeStamp = new DateTimeOffset(DateTime.Today);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.CustomDate)
                {
                    TimeStamp = new DateTimeOffset(DateTime.Today);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.Today)
                {
                    TimeStamp = new DateTimeOffset(Constants.Today.Ticks, TimeSpan.Zero);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.Yesterday)
                {
                    TimeStamp = new DateTimeOffset(Constants.Yesterday.Ticks, TimeSpan.Zero);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.LastWeek)
                {
                    TimeStamp = new DateTimeOffset(Constants.LastWeek.Ticks, TimeSpan.Zero);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.LastMonth)
                {
                    TimeStamp = new DateTimeOffset(Constants.LastMonth.Ticks, TimeSpan.Zero);
                }
                else if ((DateTime?)selectedSpecialDate.GenericValue == Constants.LastYear)
                {
                    TimeStamp = new DateTimeOffset(Constants.LastYear.Ticks, TimeSpan.Zero);
                }
                else
                {
                    TimeStamp = new DateTimeOffset(DateTime.Today);
                }

                // Raised after TimeStamp so listeners see the new date together with the new
                // selection.
                OnPropertyChanged();

                OnPropertyChanged(nameof(CustomDateVisible));
            }
        }

        public bool CustomDateVisible
        {
            get
            {
                // Shows the free date input only when the custom entry is selected.
                return SelectedSpecialDate?.GenericValue is DateTime date && date == Constants.CustomDate;
            }
        }

        public DateTimeOffset? TimeStamp
        {
            get => timeStamp;
            set { timeStamp = value; OnPropertyChanged(); OnPropertyChanged(nameof(AcceptOperation)); ((CobRelayCommand)CmdOK)?.OnRaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Serves as CmdOK's can-execute check and validates only the field of the selected type.
        /// Size 0 passes, while -1 or null fails. An empty Mask fails, and date types only need a
        /// non-null TimeStamp. Any kind not listed returns false.
        /// </summary>
        public bool AcceptOperation
        {
            get
            {
                if (SelectedFilterType == null)
                {
                    return false;
                }

                switch ((FilterType?)SelectedFilterType.GenericValue)
                {
                    case FilterType.WholeDirectory:
                        return !string.IsNullOrEmpty(Mask);

                    case FilterType.Mask:
                        return !string.IsNullOrEmpty(Mask);

                    case FilterType.RegularExpression:
                        return !string.IsNullOrEmpty(Mask);

                    case FilterType.SizeEqualTo:
                        return Size != null && Size >= 0.0;

                    case FilterType.SizeSmallerThan:
                        return Size != null && Size >= 0.0;

                    case FilterType.SizeLargerThan:
                        return Size != null && Size >= 0.0;

                    case FilterType.ModifyDateOlderThan:
                        return TimeStamp != null;

                    case FilterType.ModifyDateEqualTo:
                        return TimeStamp != null;

                    case FilterType.CreateDateOlderThan:
                        return TimeStamp != null;

                    case FilterType.CreateDateNewerThan:
                        return TimeStamp != null;

                    case FilterType.CreateDateEqualTo:
                        return TimeStamp != null;

                    case FilterType.ModifyDateNewerThan:
                        return TimeStamp != null;

                    default:
                        return false;
                }
            }
        }

        #endregion // Setter and Getters

        #region Private Methods

        /// <summary>
        /// Every field is written regardless of type, so values left in hidden fields are stored
        /// too. Null selections fall back to Exclude and Mask.
        /// </summary>
        private void OkPressed(object? arg)
        {
            currentFilter.Affinity = (FilterAffinity?)selectedBehavior?.GenericValue ?? FilterAffinity.Exclude;

            currentFilter.FilterKind = (FilterType?)selectedFilterType?.GenericValue ?? FilterType.Mask;

            currentFilter.Mask = Mask;

            // The cast truncates toward zero: a Size of 1023.9 is stored as 1023.
            currentFilter.Size = (long?)Size;

            // .DateTime drops the offset and keeps the clock ticks set earlier.
            if (TimeStamp != null) { currentFilter.TimeStamp = TimeStamp.Value.DateTime; } else { currentFilter.TimeStamp = null; }

            Result.Result = CobDialogResult.OK;

            // The caller reads the filter from Output after the dialog closes.
            Result.Output.Add(currentFilter.Clone());

            // The close signal comes after Result is filled, so a listener reacting to it sees the
            // final result.
            OnSignalizeClose(EventArgs.Empty);
        }

        /// <summary>
        /// Leaves the filter unchanged, so an edited filter keeps its earlier values.
        /// </summary>
        private void CancelPressed(object? arg)
        {
            Result.Result = CobDialogResult.Cancel;

            OnSignalizeClose(EventArgs.Empty);
        }

        /// <summary>
        /// The two items are added in this order, which sets their display order.
        /// </summary>
        private void PopulateBehaviors()
        {
            Behaviors.Clear();

            var item = new CobListItem{ Caption = _translator[353], GenericValue = FilterAffinity.IncludeOnly };

            Behaviors.Add(item);

            item = new CobListItem { Caption = _translator[354], GenericValue = FilterAffinity.Exclude };

            Behaviors.Add(item);
        }

        /// <summary>
        /// Adds twelve types, each with its own case in AcceptOperation, in this display order.
        /// </summary>
        private void PopulateFilterTypes()
        {
            FilterTypes.Clear();

            var item = new CobListItem{ Caption = _translator[577], GenericValue = FilterType.WholeDirectory };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[355], GenericValue = FilterType.Mask };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[356], GenericValue = FilterType.RegularExpression };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[357], GenericValue = FilterType.SizeEqualTo };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[358], GenericValue = FilterType.SizeLargerThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[359], GenericValue = FilterType.SizeSmallerThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[360], GenericValue = FilterType.CreateDateNewerThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[361], GenericValue = FilterType.CreateDateOlderThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[362], GenericValue = FilterType.CreateDateEqualTo };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[363], GenericValue = FilterType.ModifyDateNewerThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[364], GenericValue = FilterType.ModifyDateOlderThan };

            FilterTypes.Add(item);

            item = new CobListItem { Caption = _translator[365], GenericValue = FilterType.ModifyDateEqualTo };

            FilterTypes.Add(item);
        }

        /// <summary>
        /// The custom entry goes first; the constructor searches for it by value when the stored
        /// date matches no preset.
        /// </summary>
        private void PopulateSpecialDates()
        {
            SpecialDates.Clear();

            var item = new CobListItem { Caption = _translator[366], GenericValue = Constants.CustomDate };

            SpecialDates.Add(item);

            item = new CobListItem { Caption = _translator[367], GenericValue = Constants.Today };

            SpecialDates.Add(item);

            item = new CobListItem { Caption = _translator[368], GenericValue = Constants.Yesterday };

            SpecialDates.Add(item);

            item = new CobListItem { Caption = _translator[369], GenericValue = Constants.LastWeek };

            SpecialDates.Add(item);

            item = new CobListItem { Caption = _translator[370], GenericValue = Constants.LastMonth };

            SpecialDates.Add(item);

            item = new CobListItem { Caption = _translator[371], GenericValue = Constants.LastYear };

            SpecialDates.Add(item);
        }

        #endregion // Private Methods
    }
}
