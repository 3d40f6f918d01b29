/*
 * Keeps the time zone list and the daylight saving rule list used by the clock pages.
 * DownloadTimezonesAndRules starts two web service calls. Each completion writes its XML text to
 * the Data folder in isolated storage, and the completion that finishes second calls FillList to
 * load both files into LstTimeZones and LstRules, then reports through TimeZoneInfoRetrieved.
 * DayLightSavingDelta picks the rule covering today for a zone and uses GetTransitionDate, which
 * relies on the DOW list built by the static constructor, to decide whether the shift applies now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows;
using WordClock.WorldClockService;
using System.Xml.Serialization;
using System.Net.NetworkInformation;

namespace WordClock
{
    public static class TimeZones
    {
        public delegate void TimeZoneInfoRetrievedHandler(bool success);
        /// <summary>
        /// Called with true once both files are stored and loaded, or with false on the first
        /// failure. It must be set before the downloads complete, because both completions skip
        /// loading and reporting while it is null.
        /// </summary>
        public static TimeZoneInfoRetrievedHandler TimeZoneInfoRetrieved;
        /// <summary>
        /// Each completion sets its own flag, so the second one to finish sees the other flag true.
        /// DownloadTimezonesAndRules clears both, so a new download waits for two fresh results.
        /// </summary>
        static bool timezonesdownloaded = false;
        static bool rulesdownloaded = false;


        /// <summary>
        /// Assigned only by FillList and null until then; Config treats null or empty as having no
        /// zones.
        /// </summary>
        public static List<WorldClockTimeZoneInfo> LstTimeZones;
        public static List<WorldClockDayLightSavingRule> LstRules;


        static TimeZones()
        {
            CreateDowList();
        }

      
        /// <summary>
        /// True only when the Data folder and both XML files exist. The file contents are not read
        /// here, so a parse error shows up only later, in FillList.
        /// </summary>
        public static bool CheckXmlExists()
        {          
                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!appStorage.DirectoryExists("Data")) return false;
                    if (!appStorage.FileExists("Data\\timezones.xml")) return false;
                    if (!appStorage.FileExists("Data\\rules.xml")) return false;
                }
                       

            return true;
        }


        /// <summary>
        /// Returns false, after a message, only when no network is available. True means both
        /// requests were started, not that they finished; the results arrive on the two completion
        /// handlers in either order.
        /// </summary>
        public static bool DownloadTimezonesAndRules()
        {
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                MessageBox.Show("请将您的手机连接到互联网!", string.Empty, MessageBoxButton.OK);
                return false;
            }

            timezonesdownloaded = false;
            rulesdownloaded = false;

            WorldClockServiceClient client = new WorldClockServiceClient();                    
            client.GetTimezoneStrCompleted += new EventHandler<GetTimezoneStrCompletedEventArgs>(client_GetTimezoneStrCompleted);
            client.GetTimezoneStrAsync();

            client.GetRulesStrCompleted += new EventHandler<GetRulesStrCompletedEventArgs>(client_GetRulesStrCompleted);      
            client.GetRulesStrAsync();

            return true;
        }

        static void client_GetTimezoneStrCompleted(object sender, GetTimezoneStrCompletedEventArgs e)
        {
            try
            {
                CreateDataDir();

                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The result is read first, so a failed call leaves the stored file as it was;
                    // CreateFile then overwrites any earlier timezones.xml with the new data.
                    byte[] content = System.Text.UTF8Encoding.UTF8.GetBytes(e.Result);
                    IsolatedStorageFileStream isf = appStorage.CreateFile("Data\\timezones.xml");
                    isf.Write(content, 0, content.GetLength(0));
                    isf.Flush();
                    isf.Close();
                }

                timezonesdownloaded = true;

                // Loading waits until rules.xml is stored too. With no handler set, the file is
                // saved but the lists are not reloaded.
                if (rulesdownloaded && TimeZoneInfoRetrieved != null)
                {
                    FillList();
                    TimeZoneInfoRetrieved(true);

                }

            }
            catch
            {
                // Only the first failed call reports, then the handler is let go, so a page hears of
                // a failed download once even when both requests fail.
                if (TimeZoneInfoRetrieved != null)
                {
                    MessageBox.Show("下载区数据库失败！请稍后再试!");
                    TimeZoneInfoRetrieved(false);
                    TimeZoneInfoRetrieved = null;
                }
            }


        }

        /// <summary>
        /// Mirror of the timezones completion for rules.xml; whichever of the two finishes last
        /// loads the lists and reports.
        /// </summary>
        static void client_GetRulesStrCompleted(object sender, GetRulesStrCompletedEventArgs e)
        {
            try
            {
                CreateDataDir();

                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    byte[] content = System.Text.UTF8Encoding.UTF8.GetBytes(e.Result);
                    IsolatedStorageFileStream isf = appStorage.CreateFile("Data\\rules.xml");
                    isf.Write(content, 0, content.GetLength(0));
                    isf.Flush();
                    isf.Close();
                }

                rulesdownloaded = true;

                if (timezonesdownloaded && TimeZoneInfoRetrieved!=null)
                {
                    FillList();
                    TimeZoneInfoRetrieved(true);
                }

            }
            catch
            {
                if (TimeZoneInfoRetrieved != null)
                {
                    MessageBox.Show("下载区数据库失败！请稍后再试!");
                    TimeZoneInfoRetrieved(false);
                    TimeZoneInfoRetrieved = null;
                }
            }

        }

        /// <summary>
        /// Creating the folder on demand lets either completion run first.
        /// </summary>
        private static void CreateDataDir()
        {
            using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {

                if (appStorage.DirectoryExists("Data") == false)
                {
                    appStorage.CreateDirectory("Data");

                }
            }
        }

        #region public

        /// <summary>
        /// True once LstRules holds at least one rule; LstTimeZones is not looked at.
        /// </summary>
        public static bool HasList()
        {

            if (LstRules == null) return false;
            if (LstRules.Count < 1) return false;

            

            return true;
        }

        /// <summary>
        /// Upper-case weekday names with Monday at index 0 through Sunday at 6, so a difference of
        /// indexes counts days forward within a week.
        /// </summary>
        static List<string> DOW;
        public static void FillList()
        {

            try
            {

                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream isf = appStorage.OpenFile("Data\\timezones.xml", System.IO.FileMode.Open))
                    {
                        if (isf == null) return;
                        XmlSerializer timezonesSerializer = new XmlSerializer(typeof(List<WorldClockTimeZoneInfo>));
                        LstTimeZones = (List<WorldClockTimeZoneInfo>)timezonesSerializer.Deserialize(isf);

                        // Ordered by the UTC text with the default string comparer, so the order
                        // is textual, not numeric. Config's default indexes refer to this order.
                        LstTimeZones = LstTimeZones.OrderBy(o => o.UTC).ToList();



                    }

                    using (IsolatedStorageFileStream isf = appStorage.OpenFile("Data\\rules.xml", System.IO.FileMode.Open))
                    {
                        if (isf == null) return;
                        XmlSerializer rulesSerializer = new XmlSerializer(typeof(List<WorldClockDayLightSavingRule>));
                        LstRules = (List<WorldClockDayLightSavingRule>)rulesSerializer.Deserialize(isf);

                    }

                }
            }
            catch
            {
                // Any open or parse error ends up here. A list assigned before the error keeps its
                // new value, so LstTimeZones can be replaced while LstRules is not.
                MessageBox.Show("时区数据库发生错误。请更新您的时区数据！  ");

            }


        }

        //this is used because we can not rely on system.datetime.getdayofweek to return english...
        static void CreateDowList()
        {
            
            DOW = new List<string>();

            DOW.Add(DayOfWeek.Monday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Tuesday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Wednesday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Thursday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Friday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Saturday.ToString().ToUpper());
            DOW.Add(DayOfWeek.Sunday.ToString().ToUpper());

        }

        /// <summary>
        /// Returns the rule's Delta when today's rule for the zone puts the current moment inside
        /// its transition window. It returns 0 when the zone has no daylight saving, no rule covers
        /// today, or the data fails to parse.
        /// </summary>
        public static int DayLightSavingDelta(WorldClockTimeZoneInfo tz)
        {
            if (tz.DayLightSaving == false) return 0;

            try
            {
                //look for rules between dates that match
                WorldClockDayLightSavingRule objRule = LstRules.Where(o => o.Id == tz.Id && o.DateStart <= DateTime.Today && o.DateEnd >= DateTime.Today).SingleOrDefault();
                // SingleOrDefault gives null when no rule's date range contains today and throws
                // when two do; the catch below turns a throw into a message and a 0.
                if (objRule == null || objRule.Id != tz.Id)
                {
                    // The message appears only when the zone has no rules at all. Rules that exist
                    // but cover other dates give 0 silently.
                    int c = LstRules.Where(o => o.Id == tz.Id).Count();
                    if (c == 0) MessageBox.Show("无效的夏令数据!");  
                    
                    return 0;
                }

                DateTime tstart =  GetTransitionDate(objRule.TransitionStart);
                DateTime tend =  GetTransitionDate(objRule.TransitionEnd);



                // Start before end within the year, e.g. start in month 3 and end in month 10: the
                // shift applies only between the two instants.
                if (tstart < tend)
                {
                    if (DateTime.Now < tstart || DateTime.Now > tend) return 0;

                    return (int)objRule.Delta;

                }

                // Otherwise the period wraps the year end, e.g. start in month 10 and end in month
                // 4: the shift is off only after end and before start.
                if (DateTime.Now < tstart && DateTime.Now > tend) return 0;

                // The cast truncates a fractional Delta toward zero.
                return (int)objRule.Delta;

            }
            catch
            {
                MessageBox.Show("无效夏令数据！请更新您的时区数据库！ ");
            }

            return 0;

     

        }

        static DateTime GetTransitionDate(string transitiondatestring)
        {
            //example: M:04 W:01 DOW:SUNDAY T:02:00:00
            int month = int.Parse(transitiondatestring.Substring(2, transitiondatestring.IndexOf("W") - 3));
            // Using the example above, the first W is at index 5 and the first D at 10. So month
            // reads 2 characters from index 2 ("04"), week reads 2 from index 7 ("01"), and dow
            // spans from after "DOW:" to the space before "T:", giving "SUNDAY". The fields must
            // keep this order and spacing.
            int week = int.Parse(transitiondatestring.Substring(transitiondatestring.IndexOf("W") + 2, transitiondatestring.IndexOf("D") - transitiondatestring.IndexOf("W") - 3));
            string dow = transitiondatestring.Substring(transitiondatestring.IndexOf("DOW") + 4, transitiondatestring.IndexOf("T:") - transitiondatestring.IndexOf("DOW") - 5);


            // The 1st of the rule's month in the current year, at 00:00:01; that extra second
            // carries into the result.
            DateTime firstday = new DateTime(DateTime.Today.Year, month, 1, 0, 0, 1);
            string firstdayofweek = firstday.DayOfWeek.ToString().ToUpper();

            int firstdayindex = DOW.IndexOf(firstdayofweek);
            int daytoadd = DOW.IndexOf(dow.ToUpper());
            DateTime dst1 = new DateTime();
            // If the 1st is a Wednesday (index 2) and the rule asks for Sunday (6), 4 days are
            // added, giving the 5th. If the 1st is a Friday (4) and Monday (0) is wanted,
            // 7-(4-0)=3 days are added, giving the 4th.
            if (daytoadd >= firstdayindex)
                dst1 = firstday.AddDays(daytoadd - firstdayindex);
            else
                dst1 = firstday.AddDays(7 - (firstdayindex - daytoadd));

            // Week n adds 7*(n-1) days. In a 30-day month whose first Sunday is the 5th, week 5
            // lands on the 3rd of the next month and the checks below pull it back to the 26th.
            DateTime dt = dst1.AddDays(7 * (week - 1));
            if (dt.Month > month) dt = dt.AddDays(-7);
            if (dt.Month > month) dt = dt.AddDays(-7);

            // Only the hour of the T: part is added; its minutes and seconds are not.
            DateTime timeofday = DateTime.Parse(transitiondatestring.Substring(transitiondatestring.IndexOf("T:") + 2, 8));
            dt = dt.AddHours(timeofday.Hour);

            return dt;
        }



        #endregion

        /// <summary>
        /// Shape that XmlSerializer reads from timezones.xml. Config compares Offset with the local
        /// UTC offset in minutes, and Id links a zone to its rules.
        /// </summary>
        public class WorldClockTimeZoneInfo
        {

            public int Id { get; set; }

            public string UTC { get; set; }

            public string DisplayName { get; set; }


            public string ShortName { get; set; }

            public int Offset { get; set; }

            public bool DayLightSaving { get; set; }


           
        }

        /// <summary>
        /// Shape read from rules.xml. DateStart and DateEnd bound when a rule is chosen, and the
        /// transition strings use the format GetTransitionDate parses.
        /// </summary>
        public class WorldClockDayLightSavingRule
        {
            public int Id { get; set; }

            public DateTime DateStart { get; set; }

            public DateTime DateEnd { get; set; }

            public string TransitionStart { get; set; }

            public string TransitionEnd { get; set; }

            public float Delta { get; set; }

          
        }
    }
}
