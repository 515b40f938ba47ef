/*
 * Loads scheduled report tasks from the database, registers each with a cron daemon, and on every
 * trigger builds the report files that are still missing for past monthly periods, then emails
 * each new file. The constructor reads the task rows, resolves each task's template from the user
 * patterns, adds one cron job per task using its Sending_period, and reads the SMTP and
 * template-path properties into fields. A cron job runs TaskAPTSenderJob, then TakeProtocol, then
 * MakeReport, which calls SendToEmail for every file it creates. StartScheduler and StopScheduler
 * only start and stop the shared daemon, so jobs are added before the daemon starts.
 */
using Logging;
using ReportGenetrator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using Fensavo;
using System.Threading;
using DeviceWork;
using SerialTepl;
using BDConfigTepl;
using BDConfigTepl.AutoReports;
using BDConfigTepl.Assessment;
using CronNET;
using ReaderTepl;
using Utils;

internal sealed class AutoReportScheduler
{

    /// <summary>
    /// Static, so every scheduler instance adds its jobs to the same daemon, and Start or Stop on
    /// any instance affects all of them.
    /// </summary>
    private static CronDaemon _cronDaemon = new CronDaemon(); // Holds methods for triggering event alarm for each skeduler

    readonly BDNode _bdNode;

    private readonly List<AutoReportTask> _autoReportTasks = new List<AutoReportTask>();

    /// <summary>
    /// Loaded with -1 in the constructor; a task's report is looked up here by Num, so it stays
    /// null when no pattern matches the task's template_id.
    /// </summary>
    private Node.UserPatternItems.Item[] _userPatternItems;

    /// <summary>
    /// SMTP - username 
    /// </summary>
    private string _smtpUsername;

    /// <summary>
    /// SMTP - проль
    /// </summary>
    private string _smtpPass;

    private string _smtpFromEmail;
    private string _smtpServer;
    private int _smtpServerPort;
    private bool _smtpSSL;
    private bool _smtpAuth;

    /// <summary>
    ///  директория шаблонов таблиц екселя
    /// </summary>
    private string _templateDb;

    /// <summary>
    /// Serialises report generation, so overlapping cron triggers run one after another.
    /// </summary>
    private object _lockTask = new object();

    /// <summary>
    /// Конструктор отчётов
    /// </summary>
    /// <param name="bdNode"></param>
    public AutoReportScheduler(BDNode bdNode)
    {
        // Everything runs in one try, so an exception such as a DBNull id or a non-numeric port
        // stops the remaining steps, and any fields not yet set stay at their defaults.
        try
        {
            _bdNode = bdNode;
            _userPatternItems = Node.GetUserPatternsFromTable(-1, _bdNode.bdconnect);

            var tables = _bdNode.bdconnect.GetPlaceAutoReportTasks(new[] { -1 });
            Logger.Debug(@"Чтение заданий авторегистрации");
            if (tables != null)
            {
                foreach (var row in tables.Rows.Cast<DataRow>())
                {
                    // Nullable columns get defaults: a missing ok flag means active, and missing
                    // first and last dates give a period from day 1 to day 31. Casts on id,
                    // template_id, date_start and plc_id throw on DBNull.
                    var reportTask = new AutoReportTask
                    {
                        id = (int)row["id"],
                        report = _userPatternItems.FirstOrDefault(it => it.Num == (int)row["template_id"]),
                        type_arhiv = (int)row["type_arhiv"],
                        directory = ((string)(Convert.IsDBNull(row["directory"])
                            ? string.Empty
                            : row["directory"])).Replace(@"/", @"\"),
                        emails = (string)(Convert.IsDBNull(row["emails"])
                            ? string.Empty
                            : row["emails"]),
                        aktiv_tsk = (bool)(Convert.IsDBNull(row["ok"])
                            ? true
                            : row["ok"]),
                        date_start = (DateTime)row["date_start"],
                        plc_id = (int)row["plc_id"],
                        first_date = (DateTime)(Convert.IsDBNull(row["first_date"])
                            ? new DateTime(2000, 1, 1)
                            : row["first_date"]),
                        last_date = (DateTime)(Convert.IsDBNull(row["last_date"])
                            ? new DateTime(2000, 1, 31)
                            : row["last_date"]),
                        do_date = (DateTime)(Convert.IsDBNull(row["do_date"])
                            ? new DateTime(2000, 1, 1)
                            : row["do_date"]),
                        Sending_period = (string)(Convert.IsDBNull(row["Sending_period"])
                            ? string.Empty
                            : row["Sending_period"])
                    };

                    _autoReportTasks.Add(reportTask);
                }
            }
            // Jobs are added only after all rows are read. Each iteration captures its own item,
            // so each job runs its own task.
            foreach (var item in _autoReportTasks)
            {
                var period = item.Sending_period;
                Logger.Debug(@"item.Sending_period: " + period);
                Action<Object> action = TaskAPTSenderJob;
                _cronDaemon.AddJob(period, () => action(item));
            }

            // Any SMTP key that is missing leaves its field null, 0 or false, and SendToEmail uses
            // those values as they are.
            var bdPorps = _bdNode.bdconnect.GetBDProperties();

            if (bdPorps.ContainsKey(@"SMTP-username"))
            {
                _smtpUsername = bdPorps[@"SMTP-username"];
            }

            if (bdPorps.ContainsKey(@"SMTP-pass"))
            {
                // The stored password is decrypted with a fixed key before use.
                _smtpPass = EncryptString.Decrypt(bdPorps[@"SMTP-pass"], @"<ENCRYPTION_KEY>");
            }

            if (bdPorps.ContainsKey(@"SMTP-from"))
            {
                _smtpFromEmail = bdPorps[@"SMTP-from"];
            }

            if (bdPorps.ContainsKey(@"SMTP-serverUrl"))
            {
                _smtpServer = bdPorps[@"SMTP-serverUrl"];
            }

            if (bdPorps.ContainsKey(@"SMTP-serverPort"))
            {
                _smtpServerPort = int.Parse(bdPorps[@"SMTP-serverPort"]);
            }

            if (bdPorps.ContainsKey(@"SMTP-ssl"))
            {
                _smtpSSL = bool.Parse(bdPorps[@"SMTP-ssl"]);
            }

            if (bdPorps.ContainsKey(@"SMTP-auth"))
            {
                _smtpAuth = bool.Parse(bdPorps[@"SMTP-auth"]);
            }

            if (bdPorps.ContainsKey(@"TemplateReport"))
            {
                _templateDb = bdPorps[@"TemplateReport"];
            }
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
        }
    }

    /// <summary>
    /// Старт
    /// </summary>
    public bool StartScheduler()
    {
        _cronDaemon.Start();
        return true;
    }
    /// <summary>
    /// Стоп
    /// </summary>
    public void StopScheduler()
    {
        _cronDaemon.Stop();
    }
    /// <summary>
    /// Задание на формирование отчёта
    /// </summary>
    /// <param name="t"></param>
    private void TakeProtocol(object t)
    {
        // MakeReport takes this lock again, which is allowed because C# locks are re-entrant on
        // the same thread.
        lock (_lockTask)

        {
            Logger.Debug(@"TakeProtocol");
            // An argument that is not an AutoReportTask is only logged around.
            if (t is AutoReportTask task)
            {
                Logger.Debug(@"Task plc_id: " + task.plc_id.ToString() + @" report name: " + (task.report == null ? @"null" : task.report.name));
                MakeReport(task);
            }

            Logger.Debug(@"TakeProtocol End");
        }
    }

    /// <summary>
    /// Формирование отчёта
    /// </summary>
    /// <param name="task"></param>
    private void MakeReport(AutoReportTask task)
    {
        lock (_lockTask)
        {
            if (!task.aktiv_tsk)
            {
                return;
            }

            // Start day is first_date's day, clamped to the month of date_start; for example, day
            // 30 in a February of a non-leap year becomes the 28th.
            var dateStart = new DateTime(task.date_start.Year, task.date_start.Month, Math.Min(task.first_date.Day, DateTime.DaysInMonth(task.date_start.Year, task.date_start.Month)));
            DateTime dateEnd;
            // When the first day is before the last day, the period ends in the same month with
            // the last day clamped, so days 1 and 31 give April 1 to April 30. Otherwise the
            // period ends in the next month, so days 25 and 24 give the 25th to the 24th of the
            // following month.
            if (task.first_date.Day < task.last_date.Day)
            {
                var daysInMonth = DateTime.DaysInMonth(dateStart.Year, dateStart.Month);
                dateEnd = new DateTime(dateStart.Year,
                    dateStart.Month,
                    daysInMonth < task.last_date.Day
                        ? daysInMonth
                        : task.last_date.Day);
            }
            else
            {
                // The last day is clamped to the start month before AddMonths, and AddMonths
                // clamps again to the following month.
                dateEnd = new DateTime(dateStart.Year,
                        dateStart.Month,
                        Math.Min(task.last_date.Day, DateTime.DaysInMonth(dateStart.Year, dateStart.Month)))
                    .AddMonths(1);
            }

            var now = DateTime.Now;
            // One connection object is reused for every period. It is connected per period and
            // disconnected in the finally block.
            var postgres = new ReportPostGR1(null, null);
            // Both bounds move forward one month per pass while the end is before noon today, so
            // one trigger catches up on every missed month since date_start. A day clamped to 28
            // in February stays 28 in later months.
            for (; dateEnd < new DateTime(now.Year,
                                 now.Month,
                                 now.Day,
                                 12, 0, 0);
                 dateStart = dateStart.AddMonths(1), dateEnd = dateEnd.AddMonths(1))
            {
                Logger.AddMessage($"Формирование отчёта за период {dateStart} {dateEnd}");

                try
                {
                    var plc_id = task.plc_id.ToString(CultureInfo.InvariantCulture);

                    // A "Recursive_" prefix is added once for each GateConfigNode visited under
                    // the node. The prefix only appears in names built by the else branch.
                    Navigator.ReqursiveLoop(_bdNode, (nodeConfig) =>
                    {
                        if (nodeConfig is GateConfigNode)
                        {
                            plc_id = @"Recursive_" + plc_id;
                        }
                    });

                    var nameDoc = string.Empty;

                    // With AutoReportName set, the name leaves out plc_id and the archive type. A
                    // null task.report throws here, and the error is logged for that period.
                    if (Starter.settings.AutoReportName)
                    {
                        nameDoc = string.Format(@"{0}_{1}-{2}.xls",
                            task.report.name,
                            dateStart.ToString("ddMMMMMyyyy"),
                            dateEnd.ToString("ddMMMMMyyyy"));
                        // Underscores are also replaced, so the separators just inserted become
                        // hyphens as well.
                        nameDoc = nameDoc.
                            Replace(@"\", "-").
                            Replace(@"/", "-").
                            Replace(@"_", "-").
                            Replace(@"""", "-").
                            Replace(@"'", "-");
                    }
                    else
                    {
                        nameDoc = string.Format(@"{0}_{1}_{2}_{3}-{4}.xls",
                            plc_id,
                            task.report.name,
                            task.type_arhiv,
                            dateStart.ToString("ddMMMMMyyyy"),
                            dateEnd.ToString("ddMMMMMyyyy"));
                        nameDoc = nameDoc.
                            Replace(@"\", "-").
                            Replace(@"/", "-").
                            Replace(@"_", "-").
                            Replace(@"""", "-").
                            Replace(@"'", "-");
                    }

                    // The directory and name are joined with a backslash, and ".xls" is appended
                    // to a name that already ends in .xls.
                    var nameFile = string.Format(@"{0}\{1}.{2}",
                    task.directory,
                    nameDoc,
                    @"xls");

                    // An existing file marks the period as done. This keeps later triggers from
                    // rebuilding or re-sending it.
                    if (!File.Exists(nameFile))
                    {
                        var type = task.plc_id;
                        var report_id = task.report.id;
                        var type_arhiv = task.type_arhiv;

                        if (postgres.Connect(_bdNode.
                                BdIndo.ConnectBase.ToFensavo()) != StorageResponce.OK)
                        {
                            // A failed connection aborts only this period; the outer catch logs it
                            // and the loop moves to the next month.
                            throw new Exception();
                        }

                        var report = new ReportGenerator(postgres,
                            report_id,
                            type,
                            type_arhiv,
                            dateStart,
                            dateEnd);

                        // Leaves exactly one trailing backslash, and repeating this each period
                        // does not change the result. It throws if the TemplateReport property was
                        // absent.
                        _templateDb = _templateDb.TrimEnd('\\');
                        _templateDb += @"\";
                        ExcelReportRenderer.TemplatePath = _templateDb;
                        var rendererReport = FileReportRenderer.NewByFormat(@"xls", report, nameFile);
                        rendererReport.Render(0, -1);
                        Logger.Debug(@"Файл успешно сформирован: " + nameFile);
                        // Mail is sent only for files created in this pass.
                        SendToEmail(task, nameFile);
                    }
                    else
                    {
                        Logger.Debug(@"Файл найден, отчёт не формируется: " + nameFile);
                    }
                }
                catch (Exception e)
                {

                    Logger.AddMessage(e);
                }
                finally
                {
                    // Disconnecting after every period lets the next pass reconnect cleanly, even
                    // after an error.
                    if (postgres.Connected)
                    {
                        postgres.Disconnect();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Отправляет письмо с прикреплённым файлом
    /// </summary>
    /// <param name="task"></param>
    /// <param name="file"></param>
    private void SendToEmail(AutoReportTask task, string file)
    {
        // Tasks with blank emails send nothing.
        if (task.emails.Trim().Length == 0)
        {
            return;
        }

        var emails = task.emails.Split(new[] { ',', });
        if (emails.Length == 0)
        {
            return;
        }
        // Uses the SMTP settings read by the constructor, with a 60-second timeout.
        var smtpClient = new SmtpClient();
        var networkCredential = new NetworkCredential(_smtpUsername, _smtpPass);
        var message = new MailMessage();
        var mailAddressFrom = new MailAddress(_smtpFromEmail);
        smtpClient.Host = _smtpServer;
        smtpClient.Port = _smtpServerPort;
        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
        smtpClient.EnableSsl = _smtpSSL;
        smtpClient.UseDefaultCredentials = false;
        smtpClient.Credentials = networkCredential;
        smtpClient.Timeout = 60000;
        message.From = mailAddressFrom;
        message.Subject = @"report";
        message.IsBodyHtml = false;
        message.Body = string.Empty;
        // Each comma-separated entry is added as a recipient. A bad address throws here, outside
        // the try below, so MakeReport's catch logs it.
        foreach (var mail in emails)
        {
            message.To.Add(mail);
        }

        //Данные для формирования вложения
        var attachmentFile = new Attachment(file, MediaTypeNames.Application.Octet);
        //extract the ContentDisposition
        var contentDisposition = attachmentFile.ContentDisposition;
        //set various options
        contentDisposition.CreationDate = File.GetCreationTime(file);
        contentDisposition.ModificationDate = File.GetLastWriteTime(file);
        contentDisposition.ReadDate = File.GetLastAccessTime(file);
        contentDisposition.FileName = Path.GetFileName(file);
        contentDisposition.Size = new FileInfo(file).Length;
        contentDisposition.DispositionType = DispositionTypeNames.Attachment;
        message.Attachments.Add(attachmentFile);
        // Only failures of Send itself are caught and logged here.
        try
        {
            smtpClient.Send(message);
            Logger.AddMessage(@"Сообщение об оповещении успешно отправлено (email).");
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
        }
    }

    #region
    /// <summary>
    /// Соотношение типа отчёта со структурой рендерера
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public string MapLegacyName(string t)
    {
        // Maps the three listed template names to a file extension, and returns xls for every
        // other name.
        try
        {
            if (t == @"Отчет Гр №1")
            {
                return @"xls";
            }

            if (t == @"Отчет Гр №2")
            {
                return @"xlsm";
            }

            if (t == @"Отчет Гр №3")
            {
                return @"xlsm";
            }

            return @"xls";
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
            return @"xls";
        }
    }
    #endregion

    /// <summary>
    /// Matches the Action&lt;object&gt; form used for the cron jobs and passes the task straight to
    /// TakeProtocol.
    /// </summary>
    private void TaskAPTSenderJob(object t)
    {
        TakeProtocol(t);
    }
}
