/*
 * Captures log4net events in memory and returns them as colored HTML text, for use where the
 * application's config cannot be changed. When not turned off, the constructor attaches a
 * MemoryAppender to the root logger of the default repository. GetMemoryAppender drains the
 * buffered events into a string, Clear discards them, and StopMemoryAppender detaches the
 * appender. Every public method returns at once, or returns an empty string, when the instance is
 * off.
 */
using System;

using log4net;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

using log4net.Appender;
using log4net.Config;



namespace Zenriren.Basic
{
    /// <summary>
    ///   Kann App.config nicht verändert oder kann die app on Exit nicht mit Write callback werden...
    ///   verwende dann to InMemoryAppender um in den eigenmächtig zu schreiben
    /// </summary>
    public class Log4MemoryAppender
    {
        /// <summary>
        /// Buffer for captured events; it stays null when the instance is off, and the Off checks
        /// guard every use.
        /// </summary>
        MemoryAppender memoryAppender;
        /// <summary>
        /// Construction time, subtracted from each event's timestamp to give the elapsed time shown
        /// in the output.
        /// </summary>
        DateTime start;

        /// <summary>
        /// The parameterless constructor passes true, so an instance made this way is off and
        /// captures nothing.
        /// </summary>
        public Log4MemoryAppender() : this(true) { }
        public enum GetMemoryAppenderNewLine { nl2br, nlcr }

        bool Off = true;
        public Log4MemoryAppender(bool turnedOff)
        {
            Off = turnedOff;
            if (Off) return;

           
            
            start = DateTime.Now;

            memoryAppender = new MemoryAppender();
            memoryAppender.Name = "MyAppender";
            // With threshold Debug the appender drops events below Debug, even though the root
            // level below is set to All.
            memoryAppender.Threshold = log4net.Core.Level.Debug;
            memoryAppender.ActivateOptions();
            var hierarchy = LogManager.GetRepository() as Hierarchy;
            hierarchy.Root.AddAppender(memoryAppender);
            hierarchy.Root.Level = log4net.Core.Level.All;
            // Marking the hierarchy configured and raising the change event makes log4net treat
            // this setup in code as active without a config file.
            hierarchy.Configured = true;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }
        public void Clear()
        {
            if (Off) return;
            memoryAppender.Clear();
        }

        /// <summary>
        /// Builds one span per event: a color chosen by level, the time since construction, then
        /// level, logger name, method, line and rendered message, then the chosen newline. For
        /// example, a WARN event 2.5 seconds after construction starts with &lt;span
        /// style='color:#804040;'&gt;00:00:02.5000000[WARN]. The buffer is cleared afterward, so
        /// each call returns only the events logged since the last read or Clear.
        /// </summary>
        public string GetMemoryAppender(GetMemoryAppenderNewLine newline)
        {
            if (Off) return "";

            string buffer = "";
            string nlHtml = "";
            // nl2br yields an HTML break; nlcr yields a newline followed by a carriage return, in
            // that order.
            if(newline == GetMemoryAppenderNewLine.nl2br) nlHtml = "<br/>";
            if(newline == GetMemoryAppenderNewLine.nlcr) nlHtml = "\n\r";
          


            if (memoryAppender != null)
            {
                LoggingEvent[] events = memoryAppender.GetEvents();

                foreach (LoggingEvent e in events)
                {
                    TimeSpan relstart=  e.TimeStamp - start;
                    // Levels other than the four named below, such as DEBUG, keep this gray.
                    string color = "color:#404040;";
                    if (e.Level.ToString() == "INFO") color = "color:#000;";
                    if (e.Level.ToString() == "WARN") color = "color:#804040;";
                    if (e.Level.ToString() == "ERROR") color = "color:red;";
                    if (e.Level.ToString() == "FATAL") color = "color:red;";

                    buffer += "<span style='" + color + "'>";
                    buffer += relstart.ToString();

                    buffer = buffer + "["+e.Level.ToString()+"] " + e.LoggerName + "." + e.LocationInformation.MethodName + ":" + e.LocationInformation.LineNumber + " - " + e.RenderedMessage + nlHtml;

                    buffer += "</span>";

                }
                memoryAppender.Clear();
            }
            return buffer;

        }



        /// <summary>
        /// Reports appender names as HTML: first the root appenders, each followed by a break, then
        /// the appenders attached directly to individual loggers, joined without a separator.
        /// </summary>
        public string ListAppenders()
        {
            if (Off) return "";


            string x = "ListAppenders: <br>";
            // Requesting a logger first makes log4net set up its repository before the cast below.
            var thisIsJustToEnsureLog4NetIsInitialized = LogManager.GetLogger("xx");
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            foreach (var appender in hierarchy.Root.Appenders)
            {
                x = x +"Apperder-Root: " + appender.Name+"<br>";

            }
            foreach (var logger in hierarchy.GetCurrentLoggers())
            {
                foreach (var appender in ((Logger)logger).Appenders)
                {
                    x = x + "Appender: " + appender.Name;
                }
            }
            return x;
        }


        /// <summary>
        /// Detaches the appender from the root logger; events already captured stay in
        /// memoryAppender and can still be read with GetMemoryAppender.
        /// </summary>
        public void StopMemoryAppender()
        {
            if (Off) return;


            var hierarchy = LogManager.GetRepository() as Hierarchy;
            hierarchy.Root.RemoveAppender(memoryAppender);
            hierarchy.Configured = true;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);

        }





    }
}
