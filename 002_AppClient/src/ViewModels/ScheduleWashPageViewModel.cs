/*
 * Lets the user choose a wash day and a half-hour slot, and saves the combined date and time in
 * Settings. The constructor starts GetTime on the thread pool. GetTime reads the device's UTC
 * offset, gets the server time (falling back to the device UTC clock) and calls FillList, which
 * moves to the main thread to set MinDate and the first slot list. Changing CalendarSelectedDate
 * rebuilds the slots with ResetBlockList, drops a chosen slot the new day no longer offers, and
 * copies the date into DateSelected. RefreshBlock then joins DateSelected with BlockSelected,
 * writes WashTime, WashTimeResended and WashTimeBlock, and sets IsDateComplete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class ScheduleWashPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The "Y" format gives the year and month pattern of the current culture, taken from the
        /// device's local time.
        /// </summary>
        private string selectedMonth = DateTime.Now.ToString("Y");
        private ObservableRangeCollection<BlocksModel> _itemList { get; set; }
        public ObservableRangeCollection<BlocksModel> ItemList
        {
            get => _itemList;
            set
            {
                _itemList = value;
                OnPropertyChanged(nameof(ItemList));
            }
        }

        public BlocksModel _blockSelected { get; set; }
        /// <summary>
        /// Setting the slot recomputes the saved date and time through RefreshBlock. Writing
        /// _blockSelected directly skips that step.
        /// </summary>
        public BlocksModel BlockSelected
        {
            get => _blockSelected;
            set
            {
                _blockSelected = value;
                OnPropertyChanged(nameof(BlockSelected));
                RefreshBlock();
            }
        }

        private DateTime _serverTime;
        private DateTime _minDate;
        private DateTime? _dateSelected;
        private MonthViewSettings _monthViewSettings;

        private DateTime _calendarSelectedDate { get; set; }

        public DateTime CalendarSelectedDate
        {
            get => _calendarSelectedDate;
            set
            {
                _calendarSelectedDate = value;
                // The slot list is rebuilt for the new day before the date is applied, so
                // RefreshBlock combines the new date with the slot still selected, unless the new
                // day no longer offers that slot.
                ResetBlockList(_calendarSelectedDate);
                if (BlockSelected != null && !ItemList.Any(b => b.Id == BlockSelected.Id))
                    BlockSelected = null;
                OnPropertyChanged(nameof(CalendarSelectedDate));
                // Runs after the field is assigned, because OnDateSelectedCommand reads
                // CalendarSelectedDate rather than its parameter.
                OnDateSelectedCommand(_calendarSelectedDate);
            }
        }

        /// <summary>
        /// Writes Settings only when both a date and a slot exist. With a date but no slot, only
        /// IsDateComplete is cleared, and Settings keep the last complete choice.
        /// </summary>
        private void RefreshBlock()
        {
            if (DateSelected != null)
            {
                if (DateSelected != null)
                {
                    if (BlockSelected != null)
                    {
                        var timeSpan = new TimeSpan(BlockSelected.Hour, BlockSelected.Minutes, 0);
                        // Formatting with "d" and parsing again both use the current culture and
                        // keep only the day, which drops the slot added earlier. Without this
                        // step, picking 10:00 and then 14:30 would add both times. For example, a
                        // day already set to 10:00, given the slot Hour 14 and Minutes 30, becomes
                        // that day at 14:30.
                        DateSelected = DateTime.Parse(DateSelected.Value.ToString("d")) + timeSpan;
                        IsDateComplete = true;

                        Settings.WashTime = DateSelected.Value;
                        Settings.WashTimeResended = Settings.WashTime;

                        Settings.WashTimeBlock = BlockSelected.Name;
                    }
                    else
                    {
                        IsDateComplete = false;
                    }
                }
            }
        }

        private bool _isDateComplete { get; set; }

        public bool IsDateComplete
        {
            get => _isDateComplete;
            set
            {
                _isDateComplete = value;
                OnPropertyChanged(nameof(IsDateComplete));
            }
        }

        /// <summary>
        /// The getter returns the later of the stored server time and the device's UtcNow. For
        /// example, server 10:00 and device 10:05 give 10:05. Before any value is set, the stored
        /// default is earlier than any clock, so the getter returns UtcNow.
        /// </summary>
        public DateTime ServerDate
        {
            get => _serverTime >= DateTime.UtcNow ? _serverTime : DateTime.UtcNow;
            set
            {
                _serverTime = value;
                OnPropertyChanged(nameof(ServerDate));
            }
        }

        /// <summary>
        /// The earliest day the calendar lets the user pick; FillList sets it to now, or to
        /// tomorrow when no slot is left today.
        /// </summary>
        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                OnPropertyChanged(nameof(MinDate));
            }
        }

        public DateTime? DateSelected
        {
            get => _dateSelected;
            set
            {
                _dateSelected = value;
                OnPropertyChanged(nameof(DateSelected));
            }
        }

        public MonthViewSettings monthViewSettings
        {
            get { return this._monthViewSettings; }
            set
            {
                this._monthViewSettings = value;
                OnPropertyChanged(nameof(monthViewSettings));
            }
        }

        public string SelectedMonth
        {
            get { return selectedMonth; }
            set { selectedMonth = value; OnPropertyChanged(nameof(SelectedMonth)); }
        }

        private UserService _userService;

        public Command DateSelectedcommand { get; set; }

        /// <summary>
        /// The local UTC offset in hours, set by GetTime before FillList runs. Adding it turns
        /// server UTC times into local ones. It is zero until GetTime sets it.
        /// </summary>
        private double Offset { get; set; }

        /// <summary>
        /// GetTime runs on the thread pool, so the constructor returns at once. That is also why
        /// FillList has to switch to the main thread before it touches bound properties.
        /// </summary>
        public ScheduleWashPageViewModel()
        {
            DateSelectedcommand = new Command(obj =>
            {
                OnDateSelectedCommand(obj);
            });

            ItemList = new ObservableRangeCollection<BlocksModel>();
            _userService = new UserService();
            _monthViewSettings = new MonthViewSettings();
            Task.Run(() => GetTime());

            App.Logger.LogEvent("Schedule");
        }

        /// <summary>
        /// Ignores its argument and uses CalendarSelectedDate. A default (never set) date is
        /// skipped, so DateSelected stays null until a real day is chosen.
        /// </summary>
        private void OnDateSelectedCommand(object o)
        {
            if (CalendarSelectedDate != default(DateTime))
            {
                DateSelected = CalendarSelectedDate;
                RefreshBlock();
            }
        }

        /// <summary>
        /// Converts the server time to local time and looks for a slot starting in the hour one
        /// hour ahead. Example: 13:20 UTC with Offset -3 gives 10:20, so block is 11. A slot has
        /// Hour 11, so today stays open from 11:00 on. At 22:10 local, block is 23: no slot has
        /// that hour and block is not below 9, so today closes and tomorrow becomes the first day.
        /// </summary>
        public void FillList(DateTime currentServerTime)
        {

            MainThread.BeginInvokeOnMainThread(() =>
             {
                 DateTime time = currentServerTime.AddHours(Offset);
                 int block = time.AddHours(1).Hour;
                 var Blocks = GetBlocks();

                 var nextHourBlock = Blocks.FirstOrDefault(d => d.Hour == block);
                 // Compares only the day of the year, against the device's local clock.
                 bool currentDay = time.DayOfYear == DateTime.Now.DayOfYear;

                 // Early in the day (block before 9 and before 17:00), today stays open even
                 // though no slot matches block, and every slot is offered.
                 if (nextHourBlock != null || ((currentDay && block < 9 && time.Hour < 17)))
                 {
                     MinDate = DateTime.Now;
                     if (block < 9)
                     {
                         ItemList.AddRange(Blocks);
                     }
                     else
                     {
                         var laterBlocks = Blocks.Where(b => b.Hour >= time.AddHours(1).Hour).ToList();

                         ItemList.AddRange(laterBlocks);
                     }
                 }
                 else
                 {
                     // Setting CalendarSelectedDate runs its setter, so the slot list is rebuilt
                     // and the date is copied into DateSelected right away.
                     MinDate = DateTime.Now.AddDays(1);
                     // Today, selected when the page opened, is no longer offered.
                     CalendarSelectedDate = MinDate;
                     ItemList.AddRange(Blocks);
                 }


                 // ResetBlockList replaces the list with its own minute-based cutoff, so what the
                 // page finally shows is decided there. It uses time only for the day check.
                 ResetBlockList(time);

             });
        }

        /// <summary>
        /// For today, while the local hour is 17 or less, it offers only slots at least about an
        /// hour away; otherwise it offers every slot. Minutes 0 to 15 start the list at the next
        /// hour plus one at :00. Minutes 16 to 30 start it at :30 of that hour. Minutes 31 and
        /// later skip to the hour after that. For example, 10:10 gives 11:00 onward, 10:20 gives
        /// 11:30 onward, and 10:45 gives 12:00 onward. Any exception leaves the list as it was.
        /// </summary>
        private void ResetBlockList(DateTime time)
        {
            try
            {
                if (time == default(DateTime)) return;
                DateTime currentBlockDate = ServerDate.AddHours(Offset);

                var Blocks = GetBlocks();
                bool currentDay = time.DayOfYear == DateTime.Now.DayOfYear;

                int hoursPlus = currentBlockDate.Minute <= 30 ? 1 : 2;
                int minutesPlus = (currentBlockDate.Minute <= 30 && currentBlockDate.Minute > 15) ? 30 : 0;

                // 17:xx still counts as today's hours; for example, 17:10 leaves the 18:00 and
                // 18:30 slots.
                if (currentDay && currentBlockDate.Hour <= 17)
                {
                    if (currentBlockDate.Hour < 8)
                    {
                        ItemList.ReplaceRange(Blocks);
                    }
                    else
                    {
                        int firstHour = currentBlockDate.AddHours(hoursPlus).Hour;
                        ItemList.ReplaceRange(Blocks.Where(b => b.Hour > firstHour || (b.Hour == firstHour && b.Minutes >= minutesPlus)).ToList());
                    }
                }
                else
                {
                    ItemList.ReplaceRange(Blocks);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a new list of 20 half-hour slots, from 09:00 to 18:30, on every call. Because the
        /// instances are new each time, callers match slots by Id, not by reference.
        /// </summary>
        private ObservableRangeCollection<BlocksModel> GetBlocks()
        {
            var list = new ObservableRangeCollection<BlocksModel>();
            list.Add(new BlocksModel { Id = "09:00:00", Hour = 9, Minutes = 0, Name = "09:00 a 09:30" });
            list.Add(new BlocksModel { Id = "09:30:00", Hour = 9, Minutes = 30, Name = "09:30 a 10:00" });
            list.Add(new BlocksModel { Id = "10:00:00", Hour = 10, Minutes = 0, Name = "10:00 a 10:30" });
            list.Add(new BlocksModel { Id = "10:30:00", Hour = 10, Minutes = 30, Name = "10:30 a 11:00" });
            list.Add(new BlocksModel { Id = "11:00:00", Hour = 11, Minutes = 0, Name = "11:00 a 11:30" });
            list.Add(new BlocksModel { Id = "11:30:00", Hour = 11, Minutes = 30, Name = "11:30 a 12:00" });
            list.Add(new BlocksModel { Id = "12:00:00", Hour = 12, Minutes = 0, Name = "12:00 a 12:30" });
            list.Add(new BlocksModel { Id = "12:30:00", Hour = 12, Minutes = 30, Name = "12:30 a 13:00" });
            list.Add(new BlocksModel { Id = "13:00:00", Hour = 13, Minutes = 0, Name = "13:00 a 13:30" });
            list.Add(new BlocksModel { Id = "13:30:00", Hour = 13, Minutes = 30, Name = "13:30 a 14:00" });
            list.Add(new BlocksModel { Id = "14:00:00", Hour = 14, Minutes = 0, Name = "14:00 a 14:30" });
            list.Add(new BlocksModel { Id = "14:30:00", Hour = 14, Minutes = 30, Name = "14:30 a 15:00" });
            list.Add(new BlocksModel { Id = "15::00", Hour = 15, Minutes = 0, Name = "15:00 a 15:30" });
            list.Add(new BlocksModel { Id = "15:30:00", Hour = 15, Minutes = 30, Name = "15:30 a 16:00" });
            list.Add(new BlocksModel { Id = "16:00:00", Hour = 16, Minutes = 0, Name = "16:00 a 16:30" });
            list.Add(new BlocksModel { Id = "16:30:00", Hour = 16, Minutes = 30, Name = "16:30 a 17:00" });
            list.Add(new BlocksModel { Id = "17:00:00", Hour = 17, Minutes = 0, Name = "17:00 a 17:30" });
            list.Add(new BlocksModel { Id = "17:30:00", Hour = 17, Minutes = 30, Name = "17:30 a 18:00" });
            list.Add(new BlocksModel { Id = "18:00:00", Hour = 18, Minutes = 0, Name = "18:00 a 18:30" });
            list.Add(new BlocksModel { Id = "18:30:00", Hour = 18, Minutes = 30, Name = "18:30 a 19:00" });

            return list;
        }

        public async Task GetTime()
        {
            try
            {

                // The offset is read for the current moment, so it already includes any daylight
                // saving in effect.
                TimeZoneInfo localZone = TimeZoneInfo.Local;
                TimeSpan currentOffset = localZone.GetUtcOffset(DateTime.Now);
                // Set before the request so every FillList path below converts with it.
                Offset = currentOffset.TotalHours;

                var response = await _userService.GetTime<UserModel>();
                if (response != null && response.success)
                {
                    var date = response.time;
                    ServerDate = date;
                    FillList(date);
                }
                else
                {
                    // Without a server time the device's UTC clock fills the list and the first day.
                    ServerDate = DateTime.UtcNow;
                    FillList(ServerDate);
                }
            }
            catch (Exception)
            {
                // An unreachable server throws; the device's UTC clock fills the list as above.
                FillList(ServerDate);
            }
        }
    }
}
