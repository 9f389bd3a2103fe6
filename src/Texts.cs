/*
 * Holds every wizard string for one language and chooses that language. For maps a two-letter
 * code, or the system UI language when none is given, to one of four factory methods; each returns
 * a fresh, fully filled instance, and any unknown code gets English. Strings that mention a
 * folder, a version or an error carry {0} or {1} placeholders. All four languages keep the same
 * placeholders in the same fields, so a caller can format any language alike. Lang records the
 * chosen code, the same value Fonts.Load checks for Chinese.
 */
using System;
using System.Collections.Generic;

namespace LordaTor.Setup;

// Язык, если не задан, — системный: на русской Windows видят по-русски, на
// немецкой — по-немецки. Перевода на язык системы нет => английский.
sealed class Texts {
    /// <summary>
    /// Lang repeats the dictionary key its factory is stored under, so it is always one of "ru",
    /// "en", "de" or "zh", never the raw system culture name.
    /// </summary>
    public string Lang, WindowTitle, UninstallWindowTitle;
    // Лозунг под названием.
    public string Tagline;
    /// <summary>
    /// InstallHeading takes the version as {0}; InstallBody takes the install folder as {0}; the
    /// other two have no placeholder.
    /// </summary>
    public string InstallHeading, InstallBody, InstallButton, Cancel;
    /// <summary>
    /// In every language InstalledBody takes the installed version as {0} and this setup's version
    /// as {1}. InstalledBodyNoVersion takes only this setup's version, as {0}.
    /// </summary>
    public string InstalledHeading, InstalledBody, InstalledBodyNoVersion;
    /// <summary>
    /// Title and note pairs for the two choices offered over an existing copy: UpdateNote promises
    /// that local data stays, while FreshNote and the Confirm strings below describe erasing it
    /// first.
    /// </summary>
    public string UpdateTitle, UpdateNote, FreshTitle, FreshNote, Continue;
    public string ConfirmHeading, ConfirmBody, ConfirmYes, Back;
    /// <summary>
    /// The Working strings name the whole operation and take no placeholder.
    /// </summary>
    public string WorkingInstall, WorkingUpdate, WorkingUninstall;
    /// <summary>
    /// The Step strings name single stages. StepClose, StepWipe and StepReplace concern a copy
    /// already in place, StepExtract and StepShortcuts concern any install, and StepRemove concerns
    /// removal.
    /// </summary>
    public string StepExtract, StepClose, StepWipe, StepReplace, StepShortcuts, StepRemove;
    // Папка занята работающим [Normetor]Mail: просим её закрыть.
    public string CloseAppHeading, CloseAppBody;
    /// <summary>
    /// DoneInstall, DoneUpdate and DoneFresh each take the new version as {0}; DoneHeading and
    /// Finish hold the same word in all four languages but stay separate fields.
    /// </summary>
    public string DoneHeading, DoneInstall, DoneUpdate, DoneFresh, RunNow, Finish;
    /// <summary>
    /// ErrorBody and ErrorUninstallBody both begin with {0} and add a fixed closing remark after
    /// it, so whatever goes into {0} has to read as a whole sentence.
    /// </summary>
    public string ErrorHeading, ErrorBody, ErrorUninstallBody, Close;
    /// <summary>
    /// UninstallBody takes the install folder as {0}; UninstallHeading has no placeholder.
    /// </summary>
    public string UninstallHeading, UninstallBody;
    /// <summary>
    /// DeleteData offers removing local data as well. UninstallDone and UninstallDoneData report
    /// the two outcomes, data kept and data erased.
    /// </summary>
    public string DeleteData, DeleteDataNote, UninstallButton;
    public string UninstallDone, UninstallDoneData, NotInstalled;
    /// <summary>
    /// The Err strings have no placeholder and each ends with a full stop, which fits the leading
    /// {0} slot of the two error bodies.
    /// </summary>
    public string ErrBusy, ErrNoImage, ErrCanceled;

    /// <summary>
    /// Maps lowercase two-letter codes to factory methods rather than ready objects, so every
    /// lookup builds a new Texts and no caller shares or changes another caller's strings. Adding a
    /// language takes one factory and one entry here.
    /// </summary>
    static readonly Dictionary<string, Func<Texts>> All = new Dictionary<string, Func<Texts>> {
        { "ru", Ru }, { "en", En }, { "de", De }, { "zh", Zh },
    };

    /// <summary>
    /// Returns the dictionary keys directly, so it always lists exactly the codes For can resolve
    /// without falling back to English.
    /// </summary>
    public static IEnumerable<string> Languages { get { return All.Keys; } }

    public static Texts For(string lang) {
        // A null or empty argument means the system choice: a Russian UI culture gives "ru" from
        // TwoLetterISOLanguageName, which picks the Russian table, and every Chinese culture gives
        // "zh".
        if (string.IsNullOrEmpty(lang)) lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        Func<Texts> make;
        // ToLowerInvariant makes the lookup case-insensitive, so "DE" finds German. A code with no
        // entry, such as "fr", falls to English, and so does a full tag such as "de-DE", which
        // becomes "de-de" and is never split.
        return All.TryGetValue(lang.ToLowerInvariant(), out make) ? make() : En();
    }

    /// <summary>
    /// Russian table. Each factory sets every field in an object initializer; a field left out
    /// would stay null, so a new field has to be added to all four factories.
    /// </summary>
    static Texts Ru() => new Texts {
        Lang = "ru",
        WindowTitle = "Установка [Normetor]Mail",
        UninstallWindowTitle = "Удаление [Normetor]Mail",
        Tagline = "Почта для Windows и Android: несколько ящиков, без рекламы",
        InstallHeading = "Установить [Normetor]Mail {0}",
        InstallBody = "Поставлю программу в папку {0}. Права администратора не нужны. Ярлыки появятся в меню «Пуск» и на рабочем столе.",
        InstallButton = "Установить",
        Cancel = "Отмена",
        InstalledHeading = "[Normetor]Mail уже установлена",
        InstalledBody = "Сейчас стоит версия {0}, в установщике — {1}. Что сделать?",
        InstalledBodyNoVersion = "В установщике версия {0}. Что сделать?",
        UpdateTitle = "Обновить",
        UpdateNote = "Заменю файлы программы. Ящики, пароли, настройки и скачанные письма останутся.",
        FreshTitle = "Установить заново, с нуля",
        FreshNote = "Сначала сотру данные программы на этом компьютере: копию писем, настройки, сохранённые пароли.",
        Continue = "Продолжить",
        ConfirmHeading = "Стереть данные программы?",
        ConfirmBody = "Ящики и пароли на этом компьютере удалятся, письма на почтовых серверах останутся. Ящики потом добавите заново.",
        ConfirmYes = "Стереть и установить",
        Back = "Назад",
        WorkingInstall = "Устанавливаю [Normetor]Mail",
        WorkingUpdate = "Обновляю [Normetor]Mail",
        WorkingUninstall = "Удаляю [Normetor]Mail",
        StepExtract = "Распаковываю файлы",
        StepClose = "Закрываю [Normetor]Mail",
        StepWipe = "Стираю данные программы",
        StepReplace = "Заменяю файлы программы",
        StepShortcuts = "Создаю ярлыки",
        StepRemove = "Убираю файлы и ярлыки",
        CloseAppHeading = "Закройте [Normetor]Mail",
        CloseAppBody = "Программа ещё работает, и её файлы заняты. Закройте её: значок в трее, правая кнопка, «Выход». Я продолжу сам, как только она закроется.",
        DoneHeading = "Готово",
        DoneInstall = "[Normetor]Mail {0} установлена. Ярлыки — в меню «Пуск» и на рабочем столе.",
        DoneUpdate = "[Normetor]Mail обновлена до версии {0}. Ящики и настройки на месте.",
        DoneFresh = "[Normetor]Mail {0} установлена заново, прежние данные стёрты.",
        RunNow = "Запустить [Normetor]Mail",
        Finish = "Готово",
        ErrorHeading = "Установка не закончилась",
        ErrorBody = "{0} Программа осталась такой, какой была до установки.",
        ErrorUninstallBody = "{0} Попробуйте ещё раз, когда программа будет закрыта.",
        Close = "Закрыть",
        UninstallHeading = "Удалить [Normetor]Mail?",
        UninstallBody = "Уберу программу из папки {0}, ярлыки и строку в «Установленных приложениях».",
        DeleteData = "Удалить и данные на этом компьютере: копию писем, настройки, сохранённые пароли",
        DeleteDataNote = "Письма на почтовых серверах останутся в любом случае.",
        UninstallButton = "Удалить",
        UninstallDone = "[Normetor]Mail удалена. Данные остались: поставите программу снова — ящики будут на месте.",
        UninstallDoneData = "[Normetor]Mail удалена вместе с данными на этом компьютере.",
        NotInstalled = "[Normetor]Mail на этом компьютере не установлена.",
        ErrBusy = "Файлы программы заняты другой программой.",
        ErrNoImage = "В установщике нет файлов программы: скачайте его заново.",
        ErrCanceled = "Установку отменили.",
    };

    /// <summary>
    /// English table. It is also what For returns for any code it cannot find, so this factory has
    /// to stay even if the dictionary entry for "en" were removed.
    /// </summary>
    static Texts En() => new Texts {
        Lang = "en",
        WindowTitle = "[Normetor]Mail Setup",
        UninstallWindowTitle = "Uninstall [Normetor]Mail",
        Tagline = "Mail for Windows and Android: several mailboxes, no ads",
        InstallHeading = "Install [Normetor]Mail {0}",
        InstallBody = "I will put the app into {0}. No administrator rights needed. Shortcuts go to the Start menu and the desktop.",
        InstallButton = "Install",
        Cancel = "Cancel",
        InstalledHeading = "[Normetor]Mail is already installed",
        InstalledBody = "Installed version: {0}, this setup: {1}. What should I do?",
        InstalledBodyNoVersion = "This setup has version {0}. What should I do?",
        UpdateTitle = "Update",
        UpdateNote = "I replace the app files. Mailboxes, passwords, settings and downloaded mail stay.",
        FreshTitle = "Reinstall from scratch",
        FreshNote = "First I erase the app data on this computer: the mail copy, settings, saved passwords.",
        Continue = "Continue",
        ConfirmHeading = "Erase the app data?",
        ConfirmBody = "Mailboxes and passwords on this computer will be deleted; mail on the mail servers stays. You will add the mailboxes again.",
        ConfirmYes = "Erase and install",
        Back = "Back",
        WorkingInstall = "Installing [Normetor]Mail",
        WorkingUpdate = "Updating [Normetor]Mail",
        WorkingUninstall = "Removing [Normetor]Mail",
        StepExtract = "Unpacking files",
        StepClose = "Closing [Normetor]Mail",
        StepWipe = "Erasing app data",
        StepReplace = "Replacing app files",
        StepShortcuts = "Creating shortcuts",
        StepRemove = "Removing files and shortcuts",
        CloseAppHeading = "Close [Normetor]Mail",
        CloseAppBody = "The app is still running and its files are busy. Close it: tray icon, right click, \"Exit\". I will continue as soon as it closes.",
        DoneHeading = "Done",
        DoneInstall = "[Normetor]Mail {0} is installed. Shortcuts are in the Start menu and on the desktop.",
        DoneUpdate = "[Normetor]Mail is updated to {0}. Mailboxes and settings are in place.",
        DoneFresh = "[Normetor]Mail {0} is installed from scratch, old data erased.",
        RunNow = "Start [Normetor]Mail",
        Finish = "Done",
        ErrorHeading = "Setup did not finish",
        ErrorBody = "{0} The app stays as it was before setup.",
        ErrorUninstallBody = "{0} Try again when the app is closed.",
        Close = "Close",
        UninstallHeading = "Uninstall [Normetor]Mail?",
        UninstallBody = "I will remove the app from {0}, the shortcuts and the entry in Installed apps.",
        DeleteData = "Also delete the data on this computer: the mail copy, settings, saved passwords",
        DeleteDataNote = "Mail on the mail servers stays in any case.",
        UninstallButton = "Uninstall",
        UninstallDone = "[Normetor]Mail is removed. The data stays: install the app again and your mailboxes are back.",
        UninstallDoneData = "[Normetor]Mail is removed together with its data on this computer.",
        NotInstalled = "[Normetor]Mail is not installed on this computer.",
        ErrBusy = "The app files are used by another program.",
        ErrNoImage = "The setup has no app files inside: download it again.",
        ErrCanceled = "Setup was canceled.",
    };

    /// <summary>
    /// German table. Its placeholders match the English table field by field, even where word order
    /// moves the version to the front, as in InstallHeading.
    /// </summary>
    static Texts De() => new Texts {
        Lang = "de",
        WindowTitle = "Installation von [Normetor]Mail",
        UninstallWindowTitle = "[Normetor]Mail deinstallieren",
        Tagline = "E-Mail für Windows und Android: mehrere Postfächer, ohne Werbung",
        InstallHeading = "[Normetor]Mail {0} installieren",
        InstallBody = "Ich lege das Programm in {0} ab. Administratorrechte sind nicht nötig. Verknüpfungen kommen ins Startmenü und auf den Desktop.",
        InstallButton = "Installieren",
        Cancel = "Abbrechen",
        InstalledHeading = "[Normetor]Mail ist bereits installiert",
        InstalledBody = "Installiert ist Version {0}, im Installer {1}. Was soll ich tun?",
        InstalledBodyNoVersion = "Im Installer ist Version {0}. Was soll ich tun?",
        UpdateTitle = "Aktualisieren",
        UpdateNote = "Ich ersetze die Programmdateien. Postfächer, Passwörter, Einstellungen und geladene E-Mails bleiben.",
        FreshTitle = "Neu installieren, von Grund auf",
        FreshNote = "Zuerst lösche ich die Programmdaten auf diesem Computer: E-Mail-Kopie, Einstellungen, gespeicherte Passwörter.",
        Continue = "Weiter",
        ConfirmHeading = "Programmdaten löschen?",
        ConfirmBody = "Postfächer und Passwörter auf diesem Computer werden gelöscht, die E-Mails auf den Mailservern bleiben. Die Postfächer fügen Sie danach neu hinzu.",
        ConfirmYes = "Löschen und installieren",
        Back = "Zurück",
        WorkingInstall = "[Normetor]Mail wird installiert",
        WorkingUpdate = "[Normetor]Mail wird aktualisiert",
        WorkingUninstall = "[Normetor]Mail wird entfernt",
        StepExtract = "Dateien werden entpackt",
        StepClose = "[Normetor]Mail wird geschlossen",
        StepWipe = "Programmdaten werden gelöscht",
        StepReplace = "Programmdateien werden ersetzt",
        StepShortcuts = "Verknüpfungen werden angelegt",
        StepRemove = "Dateien und Verknüpfungen werden entfernt",
        CloseAppHeading = "Schließen Sie [Normetor]Mail",
        CloseAppBody = "Das Programm läuft noch, seine Dateien sind belegt. Schließen Sie es: Symbol im Infobereich, Rechtsklick, „Beenden“. Ich mache weiter, sobald es geschlossen ist.",
        DoneHeading = "Fertig",
        DoneInstall = "[Normetor]Mail {0} ist installiert. Verknüpfungen liegen im Startmenü und auf dem Desktop.",
        DoneUpdate = "[Normetor]Mail ist auf Version {0} aktualisiert. Postfächer und Einstellungen sind da.",
        DoneFresh = "[Normetor]Mail {0} ist neu installiert, die alten Daten sind gelöscht.",
        RunNow = "[Normetor]Mail starten",
        Finish = "Fertig",
        ErrorHeading = "Installation nicht abgeschlossen",
        ErrorBody = "{0} Das Programm bleibt so, wie es vor der Installation war.",
        ErrorUninstallBody = "{0} Versuchen Sie es erneut, wenn das Programm geschlossen ist.",
        Close = "Schließen",
        UninstallHeading = "[Normetor]Mail deinstallieren?",
        UninstallBody = "Ich entferne das Programm aus {0}, die Verknüpfungen und den Eintrag unter „Installierte Apps“.",
        DeleteData = "Auch die Daten auf diesem Computer löschen: E-Mail-Kopie, Einstellungen, gespeicherte Passwörter",
        DeleteDataNote = "Die E-Mails auf den Mailservern bleiben in jedem Fall.",
        UninstallButton = "Deinstallieren",
        UninstallDone = "[Normetor]Mail ist entfernt. Die Daten bleiben: nach einer neuen Installation sind die Postfächer wieder da.",
        UninstallDoneData = "[Normetor]Mail ist samt Daten auf diesem Computer entfernt.",
        NotInstalled = "[Normetor]Mail ist auf diesem Computer nicht installiert.",
        ErrBusy = "Die Programmdateien werden von einem anderen Programm benutzt.",
        ErrNoImage = "Im Installer fehlen die Programmdateien: laden Sie ihn neu herunter.",
        ErrCanceled = "Die Installation wurde abgebrochen.",
    };

    /// <summary>
    /// Chinese table. Its Lang of "zh" is the one code on which Fonts.Load swaps every role to a
    /// system family, since these strings need glyphs the embedded faces lack.
    /// </summary>
    static Texts Zh() => new Texts {
        Lang = "zh",
        WindowTitle = "[Normetor]Mail 安装",
        UninstallWindowTitle = "卸载 [Normetor]Mail",
        Tagline = "适用于 Windows 和 Android 的邮件客户端：多个邮箱，无广告",
        InstallHeading = "安装 [Normetor]Mail {0}",
        InstallBody = "程序将安装到 {0}。不需要管理员权限。快捷方式会放到“开始”菜单和桌面。",
        InstallButton = "安装",
        Cancel = "取消",
        InstalledHeading = "[Normetor]Mail 已安装",
        InstalledBody = "已安装版本 {0}，安装程序版本 {1}。要怎么做？",
        InstalledBodyNoVersion = "安装程序版本 {0}。要怎么做？",
        UpdateTitle = "更新",
        UpdateNote = "替换程序文件。邮箱、密码、设置和已下载的邮件都会保留。",
        FreshTitle = "全新重装",
        FreshNote = "先删除本机上的程序数据：邮件副本、设置、保存的密码。",
        Continue = "继续",
        ConfirmHeading = "删除程序数据？",
        ConfirmBody = "本机上的邮箱和密码将被删除，邮件服务器上的邮件会保留。之后需要重新添加邮箱。",
        ConfirmYes = "删除并安装",
        Back = "返回",
        WorkingInstall = "正在安装 [Normetor]Mail",
        WorkingUpdate = "正在更新 [Normetor]Mail",
        WorkingUninstall = "正在卸载 [Normetor]Mail",
        StepExtract = "正在解压文件",
        StepClose = "正在关闭 [Normetor]Mail",
        StepWipe = "正在删除程序数据",
        StepReplace = "正在替换程序文件",
        StepShortcuts = "正在创建快捷方式",
        StepRemove = "正在删除文件和快捷方式",
        CloseAppHeading = "请关闭 [Normetor]Mail",
        CloseAppBody = "程序仍在运行，文件被占用。请关闭它：托盘图标，右键，“退出”。程序一关闭，我就继续。",
        DoneHeading = "完成",
        DoneInstall = "[Normetor]Mail {0} 已安装。快捷方式在“开始”菜单和桌面上。",
        DoneUpdate = "[Normetor]Mail 已更新到 {0}。邮箱和设置都在。",
        DoneFresh = "[Normetor]Mail {0} 已全新安装，旧数据已删除。",
        RunNow = "启动 [Normetor]Mail",
        Finish = "完成",
        ErrorHeading = "安装未完成",
        ErrorBody = "{0} 程序保持安装前的状态。",
        ErrorUninstallBody = "{0} 请在程序关闭后再试一次。",
        Close = "关闭",
        UninstallHeading = "卸载 [Normetor]Mail？",
        UninstallBody = "将从 {0} 删除程序、快捷方式以及“已安装的应用”中的条目。",
        DeleteData = "同时删除本机上的数据：邮件副本、设置、保存的密码",
        DeleteDataNote = "邮件服务器上的邮件无论如何都会保留。",
        UninstallButton = "卸载",
        UninstallDone = "[Normetor]Mail 已卸载。数据已保留：重新安装后邮箱仍在。",
        UninstallDoneData = "[Normetor]Mail 及其本机数据已删除。",
        NotInstalled = "本机未安装 [Normetor]Mail。",
        ErrBusy = "程序文件正被其他程序占用。",
        ErrNoImage = "安装程序中没有程序文件：请重新下载。",
        ErrCanceled = "安装已取消。",
    };
}
