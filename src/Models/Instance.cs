/*
 * Holds per-instance SFTP credentials and an SMTP flag as reactive properties; each setter raises
 * a change notification only when the new value differs, so bound views refresh without redundant
 * events.
 */
using ReactiveUI;

namespace DorneVel.Plugins.HetznerServer.Models
{
    public class Instance : ReactiveObject
    {
        public Instance()
        {
        }

        private string _sftpUserName;
        private string _sftpPassword;
        private string _sftpHostName;
        /// <summary>
        /// Starts as false, while the unset string fields start as null.
        /// </summary>
        private bool _smtpOwn;


        public bool SmtpOwn
        {
            get => _smtpOwn;
            set => this.RaiseAndSetIfChanged(ref _smtpOwn, value);
        }


        public string SftpUserName
        {
            get => _sftpUserName;
            set => this.RaiseAndSetIfChanged(ref _sftpUserName, value);
        }

        public string SftpPassword
        {
            get => _sftpPassword;
            set => this.RaiseAndSetIfChanged(ref _sftpPassword, value);
        }

        public string SftpHostName
        {
            get => _sftpHostName;
            set => this.RaiseAndSetIfChanged(ref _sftpHostName, value);
        }
    }
}
