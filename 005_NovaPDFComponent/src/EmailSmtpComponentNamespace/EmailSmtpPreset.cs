/*
 * Carries the message part of an e-mail sent over SMTP, on top of the server settings inherited
 * from SMTPPreset: addresses, subject, body, attachments and how they are packed. The
 * parameterless constructor and the copy constructor both stamp the same Component GUID. Default()
 * resets the base settings first and then clears the message fields.
 */
using System;
using NovaPDFComponent.SMTPComponentNamespace;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>E-mail sent through an SMTP server: the server part (SMTPPreset) and the message.</summary>
    [Serializable]
    public class EmailSmtpPreset : SMTPPreset
    {
        public EmailSmtpPreset()
        {
            // Must equal the GUID set in the EmailSmtpComponent constructor.
            Component = new Guid("{C3550D3E-A636-4BB8-B1A7-9043723C1CA9}");
        }

        public EmailSmtpPreset(Preset fromPreset) : base(fromPreset)
        {
            // Set here too, because this constructor chains to base(fromPreset) and not to the
            // parameterless one, so that assignment does not run.
            Component = new Guid("{C3550D3E-A636-4BB8-B1A7-9043723C1CA9}");
            // fromPreset must be an EmailSmtpPreset. Each message property is copied one by one,
            // so a property added to the class must also be added here and in Default().
            EmailSmtpPreset p = fromPreset as EmailSmtpPreset;
            FromAddress = p.FromAddress;
            ToAddress = p.ToAddress;
            CCAddress = p.CCAddress;
            BCCAddress = p.BCCAddress;
            Subject = p.Subject;
            Body = p.Body;
            DisplayName = p.DisplayName;
            AttachPDF = p.AttachPDF;
            AttachOtherFiles = p.AttachOtherFiles;
            OtherFiles = p.OtherFiles;
            ChangeExtension = p.ChangeExtension;
            ExtensionText = p.ExtensionText;
            Compress = p.Compress;
            LookupAddress = p.LookupAddress;
            PasswordProtection = p.PasswordProtection;
            ZipPassword = p.ZipPassword;
            SendAsText = p.SendAsText;
        }

        /// <summary>The server defaults, the PDF attached, no addresses yet.</summary>
        public override void Default()
        {
            // The base defaults come first, so the message values below are set after the SMTP
            // server part.
            base.Default();
            FromAddress = "";
            ToAddress = "";
            CCAddress = "";
            BCCAddress = "";
            Subject = "";
            Body = "";
            DisplayName = "";
            // Only AttachPDF and SendAsText start on. Other files, extension change, compression,
            // lookup and password protection start off, with ExtensionText preset to "txt".
            AttachPDF = true;
            AttachOtherFiles = false;
            OtherFiles = "";
            ChangeExtension = false;
            ExtensionText = "txt";
            Compress = false;
            LookupAddress = false;
            PasswordProtection = false;
            ZipPassword = "";
            SendAsText = true;
        }

        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string CCAddress { get; set; }
        public string BCCAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string DisplayName { get; set; }
        public bool AttachPDF { get; set; }
        public bool AttachOtherFiles { get; set; }
        public string OtherFiles { get; set; }
        public bool ChangeExtension { get; set; }
        public string ExtensionText { get; set; }
        public bool Compress { get; set; }
        public bool LookupAddress { get; set; }
        public bool PasswordProtection { get; set; }
        /// <summary>Encrypted (NovaCryptUtil).</summary>
        public string ZipPassword { get; set; }
        public bool SendAsText { get; set; }
    }
}
