/*
 * Checks the preset a component is about to save and stops the save when required settings are
 * missing or contradict each other. The single method branches on the component's concrete type,
 * so only one group of checks runs per call. Standalone watermark, overlay, signature, metadata,
 * save-rule, tag and email components check their own preset. The profile component walks the
 * presets linked to it through References in a fixed order: save, security, metadata, tags, save
 * rules, merge, open, run, copy, delete, SMTP, MAPI, Outlook, OAuth, FTP, SFTP. Each problem opens
 * a modal box owned by this window; blocking problems then return false at once, while
 * account-mismatch warnings let the save continue.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using WAFramework;
using CustomControls;
using NovaPDFUtils;
using CryptUtil;
using Telemetry;
using NovaPDFComponent.ActionComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using NovaPDFComponent.EmailOutlookComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.FTPComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.MergeComponentNamespace;
using NovaPDFComponent.MetadataComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.OpenViewerComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SaveRulesComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SFTPComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.UserTagsComponentNamespace;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>
        /// Returns false after showing an error when the preset cannot be saved as it stands, and
        /// true otherwise. The if/else-if chain tests the component's type from top to bottom and
        /// enters only the first match, so a component never reaches a later branch. Every check
        /// returns on the first problem it finds. The user therefore sees one message per attempt,
        /// even when several settings are wrong. Some branches show a message and still return
        /// true, so a caller cannot tell from the result alone whether a message appeared.
        /// </summary>
        private bool ValidateSavePreset(Component component)
        {
            // Each type branch casts CurrentPreset with as to the preset class that pairs with the
            // component and reads its fields directly. The checks rely on that pairing holding.
            if (component is TextWatermarksComponent)
            {
                // string.IsNullOrEmpty treats null and "" the same. Text made only of spaces is
                // not empty, so it passes this check.
                if (string.IsNullOrEmpty((component.CurrentPreset as TextWatermarksPreset).WatermarkText))
                {
                    // Every message in this method is built the same way. The caption comes from
                    // the "MainWindowTitle" resource and the text from a resource key. Owner is
                    // this window, with CenterOwner placement and the window's icon. ShowDialog
                    // blocks until the user closes the box, so the return that follows runs only
                    // after the message has been dismissed.
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["EmptyTextWatermarkError"].ToString(),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = this.Icon
                    }.ShowDialog();
                    // Returning here ends validation. No other setting of this preset is checked
                    // on this attempt.
                    return false;
                }
            }
            else if (component is ImageWatermarksComponent)
            {
                // The image watermark needs only a non-empty ImageFile path. Whether that file
                // exists is not checked here.
                if (string.IsNullOrEmpty((component.CurrentPreset as ImageWatermarksPreset).ImageFile))
                {
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["EmptyImageWatermarkError"].ToString(),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = this.Icon
                    }.ShowDialog();
                    return false;
                }
            }
            else if (component is OverlaysComponent)
            {
                // An overlay preset fails only when OverlayFile is null or empty. Other overlay
                // settings are not inspected.
                if (string.IsNullOrEmpty((component.CurrentPreset as OverlaysPreset).OverlayFile))
                {
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["EmptyOverlayError"].ToString(),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = this.Icon
                    }.ShowDialog();
                    return false;
                }
            }
            else if (component is SignaturesComponent)
            {
                // Any one of three conditions fails the signature preset. A File certificate needs
                // a CertificateFile. ShowGraphicalImage equal to true needs an ImageFileName,
                // whatever the certificate type. A System certificate fails only when all five
                // identity fields (Subject, SubjectName, IssuedTo, IssuedBy, FriendlyName) are
                // empty. For example, a System certificate with only FriendlyName set passes. All
                // three cases share the same EmptySignatureError text.
                if (((component.CurrentPreset as SignaturesPreset).CertificateType == CertificateType.File && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).FileCertificateData.CertificateFile)) ||
                    (((component.CurrentPreset as SignaturesPreset).ShowGraphicalImage == true) && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).ImageFileName)) ||
                    ((component.CurrentPreset as SignaturesPreset).CertificateType == CertificateType.System && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).SystemCertificateData.Subject) && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).SystemCertificateData.SubjectName) && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).SystemCertificateData.IssuedTo) && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).SystemCertificateData.IssuedBy) && string.IsNullOrEmpty((component.CurrentPreset as SignaturesPreset).SystemCertificateData.FriendlyName)))
                {
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["EmptySignatureError"].ToString(),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = this.Icon
                    }.ShowDialog();
                    return false;
                }
            }
            else if (component is AfterSaveActionComponent)
            {
                // Credentials are checked only when RunFromShell is set. If RunFromShell is false,
                // or no UserName or Password is entered, the branch falls through to the final
                // return true without any message.
                if ((component.CurrentPreset as AfterSaveActionPreset).RunFromShell)
                {
                    // Either a UserName or a Password is enough to trigger the warning; both do
                    // not need to be filled.
                    if (!string.IsNullOrEmpty((component.CurrentPreset as AfterSaveActionPreset).UserName) ||
                        !string.IsNullOrEmpty((component.CurrentPreset as AfterSaveActionPreset).Password))
                    {
                        // This box uses the Warning type rather than Error. The return true after
                        // it lets the save continue once the user has read the message.
                        new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                        {
                            MessageCaption = App._resources["MainWindowTitle"].ToString(),
                            MessageText = App._resources["RunFromShellWarning"].ToString(),
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Icon = this.Icon
                        }.ShowDialog();
                        // The early true skips nothing else, because this branch has no further
                        // checks.
                        return true;
                    }
                }
            }
            else if (component is AfterSaveCopyComponent)
            {
                // The account comparison runs only when neither UseOriginalSourceFile nor
                // UseOriginalDestinationFile is set, meaning both ends of the copy use custom
                // locations with their own credentials.
                if (!(component.CurrentPreset as AfterSaveCopyPreset).UseOriginalSourceFile &&
                    !(component.CurrentPreset as AfterSaveCopyPreset).UseOriginalDestinationFile)
                {
                    // Usernames are compared with the exact, case-sensitive string != operator.
                    // Passwords are compared after both stored values are decrypted with
                    // NovaCryptUtil.DecryptString under the same key, so the test works on the
                    // decrypted text rather than the stored strings. For example, "a" against "A"
                    // counts as different accounts.
                    if ((component.CurrentPreset as AfterSaveCopyPreset).SourceUsername != (component.CurrentPreset as AfterSaveCopyPreset).DestinationUsername ||
                        NovaCryptUtil.DecryptString((component.CurrentPreset as AfterSaveCopyPreset).SourcePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD) != NovaCryptUtil.DecryptString((component.CurrentPreset as AfterSaveCopyPreset).DestinationPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD))
                    {
                        // No return follows this box. Execution continues to the final return
                        // true, so this message does not stop the save.
                        new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                        {
                          MessageCaption = App._resources["MainWindowTitle"].ToString(),
                          MessageText = App._resources["DifferentAccountsCopyWarning"].ToString(),
                          Owner = this,
                          WindowStartupLocation = WindowStartupLocation.CenterOwner,
                          Icon = this.Icon
                        }.ShowDialog();
                    }
                }
            }
            else if (component is MetadataComponent)
            {
                // A null or empty ItemsData list passes. Only the property names (Key) are
                // checked; the values may be empty.
                if ((component.CurrentPreset as MetadataPreset).ItemsData != null && (component.CurrentPreset as MetadataPreset).ItemsData.Count > 0)
                {
                    foreach (var item in (component.CurrentPreset as MetadataPreset).ItemsData)
                    {
                        // The loop stops at the first item with a null or empty Key. For example,
                        // keys "Title", "" fail on the second item. Repeated keys are not
                        // detected.
                        if (string.IsNullOrEmpty(item.Key))
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["EmptyCustomPropertyNameError"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                            return false;
                        }
                    }
                }
            }
            else if (component is SaveRulesComponent)
            {
                // Save rules follow the same pattern as metadata. A null or empty Rules list
                // passes, and each rule needs non-empty Text.
                if ((component.CurrentPreset as SaveRulesPreset).Rules != null && (component.CurrentPreset as SaveRulesPreset).Rules.Count > 0)
                {
                    foreach (var item in (component.CurrentPreset as SaveRulesPreset).Rules)
                    {
                        // Only Text is inspected. The first rule with missing Text fails the
                        // preset, and the rules after it are not looked at.
                        if (string.IsNullOrEmpty(item.Text))
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["EmptySaveRuleError"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                            return false;
                        }
                    }
                }
            }
            else if (component is UserTagsComponent)
            {
                // A null or empty Tags list passes. Otherwise every tag is checked in order until
                // one fails.
                if ((component.CurrentPreset as UserTagsPreset).Tags != null && (component.CurrentPreset as UserTagsPreset).Tags.Count > 0)
                {
                    foreach (var item in (component.CurrentPreset as UserTagsPreset).Tags)
                    {
                        // A tag fails when its Name is null or empty, or contains a space or any
                        // of App.TagStart, App.TagEnd or App.TagMiddle. It also fails when its
                        // DefaultValue contains any of those three markers. For example, the Name
                        // "my tag" fails because of the space. An empty DefaultValue passes,
                        // because Contains on "" finds nothing. All of these cases show one shared
                        // message.
                        if (string.IsNullOrEmpty(item.Name) || item.Name.Contains(" ") || item.Name.Contains(App.TagStart) || item.Name.Contains(App.TagEnd) || item.Name.Contains(App.TagMiddle) || item.DefaultValue.Contains(App.TagStart) || item.DefaultValue.Contains(App.TagEnd) || item.DefaultValue.Contains(App.TagMiddle))
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                // string.Format fills the resource text's placeholders with
                                // TagStart, TagEnd and TagMiddle in that order, so the message
                                // shows the actual markers.
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = string.Format(App._resources["EmptyUserTagError"].ToString(), App.TagStart, App.TagEnd, App.TagMiddle),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                            return false;
                        }
                    }
                }
            }
            else
            {
                // This branch covers every component not matched above. Because && binds tighter
                // than ||, each line is a complete test for one email component type. The test
                // reads that component's own view properties, PasswordProtectionView and
                // ZipPasswordView, not its preset. If PasswordProtectionView equals true and
                // ZipPasswordView is empty, the save fails.
                if (component is EmailMapiComponent && (component as EmailMapiComponent).PasswordProtectionView == true && string.IsNullOrEmpty((component as EmailMapiComponent).ZipPasswordView) ||
                    component is EmailSmtpComponent && (component as EmailSmtpComponent).PasswordProtectionView == true && string.IsNullOrEmpty((component as EmailSmtpComponent).ZipPasswordView) ||
                    component is EmailOutlookComponent && (component as EmailOutlookComponent).PasswordProtectionView == true && string.IsNullOrEmpty((component as EmailOutlookComponent).ZipPasswordView) ||
                    component is EmailOAuthComponent && (component as EmailOAuthComponent).PasswordProtectionView == true && string.IsNullOrEmpty((component as EmailOAuthComponent).ZipPasswordView))
                {
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["EmptyEmailAttachPassword"].ToString(),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = this.Icon
                    }.ShowDialog();
                    // When none of the four email conditions match, control moves to the
                    // profile-component test. Any other component type gets no checks and reaches
                    // return true.
                    return false;
                }
                else if (component is NovaProfileComponent)
                {
                    // Desktop is the default when the profile has no linked save preset. The OAuth
                    // region reads this value later, so it must be set before that region runs.
                    NovaPDFUtils.NovaUtil.LocationType saveLocation = NovaPDFUtils.NovaUtil.LocationType.Desktop;

                    #region prompt folder and file name

                    // References maps a Semantics key to a list of linked presets. Both
                    // ContainsKey and a non-empty list are required before element [0] is read.
                    // Only the first save preset is used.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.SAVE) &&
                        component.CurrentPreset.References[Semantics.SAVE].Count > 0)
                    {
                        var savePreset = component.CurrentPreset.References[Semantics.SAVE][0] as SaveOptionsPreset;
                        // The save location is taken even in OEM builds, before the OEM test, so
                        // the later OAuth server-mode rule still applies there.
                        saveLocation = savePreset.Location;
                        // OEM builds skip the folder and file-name requirement entirely.
                        if (!App.IsOEMVersion)
                        {
                            // Only PromptSaveType None requires both SelectedFolder and FileName.
                            // Any other prompt type accepts them empty.
                            if (savePreset.PromptSaveType == PromptSaveDialogTypes.None)
                            {
                                if (string.IsNullOrEmpty(savePreset.SelectedFolder) || string.IsNullOrEmpty(savePreset.FileName))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptySaveOptionsError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion

                    #region security password

                    // Security checks depend on two view flags on the profile component. If
                    // EnableSecurityView is not true, nothing here is checked.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.SECURITY))
                    {
                        // With security enabled and ShowSecurityDlgView false, the first linked
                        // security preset must have an OwnerPassword. Count() is the LINQ
                        // extension and guards the [0] access.
                        if ((component as NovaProfileComponent).EnableSecurityView == true && (component as NovaProfileComponent).ShowSecurityDlgView == false && component.CurrentPreset.References[Semantics.SECURITY].Count() > 0 && (string.IsNullOrEmpty((component.CurrentPreset.References[Semantics.SECURITY][0] as SecurityPreset).OwnerPassword)))
                        {
                            // A Warning-type box is shown, but the return false after it blocks
                            // the save just like an error.
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["EmptySecurityPasswordError"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                            return false;
                        }
                        else if ((component as NovaProfileComponent).EnableSecurityView == true && (component as NovaProfileComponent).ShowSecurityDlgView == true && component.CurrentPreset.References[Semantics.SECURITY].Count() > 0)
                        {
                            var securityPreset = (component.CurrentPreset.References[Semantics.SECURITY][0] as SecurityPreset);
                            // This fails only when both AllowChangingOwnerPassword and
                            // AllowChangingUserPassword are false. Either one being true passes.
                            if (!securityPreset.AllowChangingOwnerPassword && !securityPreset.AllowChangingUserPassword)
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["AllowChangingError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }

                    #endregion

                    #region Metadata

                    // Linked metadata is checked only when AddCustomPropertiesView is true. Only
                    // the first metadata preset's ItemsData is walked, with the same empty-Key
                    // rule as the standalone metadata branch.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.METADATA) &&
                        (component as NovaProfileComponent).AddCustomPropertiesView == true &&
                        component.CurrentPreset.References[Semantics.METADATA].Count() > 0)
                    {
                        // This loop reads ItemsData straight from the first linked metadata
                        // preset; unlike the standalone branch, no null or Count test on ItemsData
                        // comes first.
                        foreach(var item in (component.CurrentPreset.References[Semantics.METADATA][0] as MetadataPreset).ItemsData)
                        {
                            if (string.IsNullOrEmpty(item.Key))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyCustomPropertyNameError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }

                    #endregion

                    #region Tags

                    // Linked user tags are validated only when AddUserTagsView is true, and only
                    // the first linked tags preset is read.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.USER_TAGS) &&
                       (component as NovaProfileComponent).AddUserTagsView == true &&
                       component.CurrentPreset.References[Semantics.USER_TAGS].Count() > 0)
                    {
                        foreach (var item in (component.CurrentPreset.References[Semantics.USER_TAGS][0] as UserTagsPreset).Tags)
                        {
                            // These are the same name and default-value rules as the standalone
                            // UserTagsComponent branch, so a tag that passes there also passes
                            // here.
                            if (string.IsNullOrEmpty(item.Name) || item.Name.Contains(" ") || item.Name.Contains(App.TagStart) || item.Name.Contains(App.TagEnd) || item.Name.Contains(App.TagMiddle) || item.DefaultValue.Contains(App.TagStart) || item.DefaultValue.Contains(App.TagEnd) || item.DefaultValue.Contains(App.TagMiddle))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = string.Format(App._resources["EmptyUserTagError"].ToString(), App.TagStart, App.TagEnd, App.TagMiddle),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }

                    #endregion

                    #region Save rules

                    // Linked save rules are checked only when AddSaveRulesView is true. Each rule
                    // of the first linked preset needs non-empty Text.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.SAVE_RULES) &&
                    (component as NovaProfileComponent).AddSaveRulesView == true &&
                        component.CurrentPreset.References[Semantics.SAVE_RULES].Count() > 0)
                    {
                        foreach (var item in (component.CurrentPreset.References[Semantics.SAVE_RULES][0] as SaveRulesPreset).Rules)
                        {
                            if (string.IsNullOrEmpty(item.Text))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptySaveRuleError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }

                    #endregion

                    #region merge with existing file

                    // Merge settings are checked only when merging is enabled and ShowMergeDlgView
                    // is false. In every other combination the merge preset may be incomplete.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.MERGE) &&
                        (component as NovaProfileComponent).EnableMergeView == true &&
                        (component as NovaProfileComponent).ShowMergeDlgView == false &&
                        component.CurrentPreset.References[Semantics.MERGE].Count() > 0)
                    {
                        var mergePreset = (component.CurrentPreset.References[Semantics.MERGE][0] as MergePreset);
                        // The preset fails when MergeWithExistingFile is false and no MergeFile is
                        // given. For example, MergeWithExistingFile false with MergeFile "" fails,
                        // while MergeWithExistingFile true passes with any MergeFile.
                        if (!mergePreset.MergeWithExistingFile && string.IsNullOrEmpty(mergePreset.MergeFile))
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["MergeEmptyFileError"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                            return false;
                        }
                    }

                    #endregion

                    #region open viewer

                    // Every linked open-viewer preset is checked, not just the first. The first
                    // one that fails stops the loop.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.OPEN))
                    {
                        foreach (var openPreset in component.CurrentPreset.References[Semantics.OPEN])
                        {
                            // A preset that does not open the original file must name a
                            // CustomSourceFile. When OpenOriginalFile is true, CustomSourceFile
                            // may be empty.
                            if ((openPreset as OpenViewerPreset).OpenOriginalFile == false &&
                                string.IsNullOrEmpty((openPreset as OpenViewerPreset).CustomSourceFile))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyOpenViewerError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }

                    #endregion

                    #region run after save

                    // Each run-after-save preset is checked in two steps. An empty ApplicationFile
                    // fails at once. An account mismatch with the save preset sets a flag that
                    // produces one warning after the loop.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.RUN))
                    {
                        // displayWarning latches once set. Later presets are still checked for
                        // ApplicationFile, but the account comparison is skipped for them.
                        bool displayWarning = false;
                        foreach (var runPreset in component.CurrentPreset.References[Semantics.RUN])
                        {
                            // In OEM builds no run preset is validated, and the account warning
                            // cannot be raised.
                            if (!App.IsOEMVersion)
                            {
                                if (string.IsNullOrEmpty((runPreset as AfterSaveActionPreset).ApplicationFile))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyRunApplicationError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                if (displayWarning == false && !App.IsOEMVersion)
                                {
                                    // The comparison applies only when the run preset has
                                    // credentials and the profile links a save preset.
                                    if (!string.IsNullOrEmpty((runPreset as AfterSaveActionPreset).UserName) ||
                                        !string.IsNullOrEmpty((runPreset as AfterSaveActionPreset).Password))
                                    {
                                        if (component.CurrentPreset.References.ContainsKey(Semantics.SAVE))
                                        {
                                            // Only the first linked save preset supplies the
                                            // account used for saving.
                                            SaveOptionsPreset saveOptionsPreset = component.CurrentPreset.References[Semantics.SAVE][0] as SaveOptionsPreset;
                                            if (!string.IsNullOrEmpty(saveOptionsPreset.UserName) ||
                                                !string.IsNullOrEmpty(saveOptionsPreset.Password))
                                            {
                                                // A mismatch needs credentials on both presets and
                                                // either a different UserName or a different
                                                // decrypted Password. For example, save user "a" and
                                                // run user "b" set the warning. Matching names with
                                                // passwords that decrypt to the same text do not.
                                                if (saveOptionsPreset.UserName != (runPreset as AfterSaveActionPreset).UserName ||
                                                    NovaCryptUtil.DecryptString(saveOptionsPreset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD) != NovaCryptUtil.DecryptString((runPreset as AfterSaveActionPreset).Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD))
                                                {
                                                    displayWarning = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The mismatch warning appears at most once, after every run preset has
                        // been visited. There is no return here, so validation continues with the
                        // copy region.
                        if (displayWarning)
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["DifferentAccountsSaveRunWarning"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                        }
                    }
                    #endregion

                    #region copy after save
                    // Copy presets are validated one by one, and the first invalid one stops the
                    // save. An account mismatch only sets a flag for a single warning after the
                    // loop.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.COPY))
                    {
                        bool displayWarning = false;
                        foreach (var copyPreset in component.CurrentPreset.References[Semantics.COPY])
                        {
                            // Because && binds tighter than ||, this reads as two cases. First, a
                            // custom source with an empty CustomSourceFile fails. Second, a custom
                            // destination fails when CustomDestinationFolder is empty, or when
                            // KeepOriginalFileName is false and CustomDestinationFile is empty.
                            // For example, a custom destination with a folder set and
                            // KeepOriginalFileName true passes even with no CustomDestinationFile.
                            if ((copyPreset as AfterSaveCopyPreset).UseOriginalSourceFile == false &&
                                string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).CustomSourceFile) ||
                                (copyPreset as AfterSaveCopyPreset).UseOriginalDestinationFile == false &&
                                (string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).CustomDestinationFolder) ||
                                 ((copyPreset as AfterSaveCopyPreset).KeepOriginalFileName == false &&
                                  string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).CustomDestinationFile))))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyAfterSaveCopyError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }

                            // The account comparison runs only until the first mismatch is found,
                            // and only when a save preset is linked and has a UserName or
                            // Password.
                            if (displayWarning == false && component.CurrentPreset.References.ContainsKey(Semantics.SAVE))
                            {
                                SaveOptionsPreset saveOptionsPreset = component.CurrentPreset.References[Semantics.SAVE][0] as SaveOptionsPreset;
                                if (!string.IsNullOrEmpty(saveOptionsPreset.UserName) ||
                                    !string.IsNullOrEmpty(saveOptionsPreset.Password))
                                {
                                    #region check for different accounts after save copy
                                    // A mismatch is looked for only when exactly one end of the
                                    // copy uses the original file. The other end's custom
                                    // credentials must be set and must differ from the save
                                    // preset's, by UserName or decrypted Password. When both ends
                                    // are original, or both are custom, this check never sets the
                                    // flag.
                                    if (((copyPreset as AfterSaveCopyPreset).UseOriginalSourceFile &&
                                        !(copyPreset as AfterSaveCopyPreset).UseOriginalDestinationFile &&
                                        (!string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).DestinationUsername) ||
                                         !string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).DestinationPassword)) &&
                                        (saveOptionsPreset.UserName != (copyPreset as AfterSaveCopyPreset).DestinationUsername ||
                                         NovaCryptUtil.DecryptString(saveOptionsPreset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD) != NovaCryptUtil.DecryptString((copyPreset as AfterSaveCopyPreset).DestinationPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD))) ||
                                        (!(copyPreset as AfterSaveCopyPreset).UseOriginalSourceFile &&
                                         (copyPreset as AfterSaveCopyPreset).UseOriginalDestinationFile &&
                                         (!string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).SourceUsername) ||
                                          !string.IsNullOrEmpty((copyPreset as AfterSaveCopyPreset).SourcePassword)) &&
                                         (saveOptionsPreset.UserName != (copyPreset as AfterSaveCopyPreset).SourceUsername ||
                                          NovaCryptUtil.DecryptString(saveOptionsPreset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD) != NovaCryptUtil.DecryptString((copyPreset as AfterSaveCopyPreset).SourcePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD))))
                                    {
                                        displayWarning = true;
                                    }
                                    #endregion
                                }
                            }
                        }
                        // As with run presets, the warning is shown once and does not stop the
                        // save.
                        if (displayWarning)
                        {
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["DifferentAccountsSaveCopyWarning"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }.ShowDialog();
                        }
                    }
                    #endregion

                    #region delete after save
                    // Every linked delete preset is checked. When a preset does not delete the
                    // original source file, it must name a CustomSourceFile.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.DELETE))
                    {
                        foreach (var deletePreset in component.CurrentPreset.References[Semantics.DELETE])
                        {
                            if ((deletePreset as AfterSaveDeletePreset).DeleteOriginalSourceFile == false &&
                                string.IsNullOrEmpty((deletePreset as AfterSaveDeletePreset).CustomSourceFile))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyAfterSaveDeleteError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }
                    #endregion

                    #region Smtp
                    // Each linked SMTP preset carries its own References[Semantics.ACTION] list of
                    // ActionPresets, and those actions decide which fields are required.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.SMTP))
                    {
                        foreach (var email in component.CurrentPreset.References[Semantics.SMTP])
                        {
                            // hideEmailDialog starts true and becomes false if any action has
                            // ShowSettingsDlg false. executeAction becomes true if any action has
                            // Execute true. The loop ORs across all actions rather than pairing
                            // the two flags on one action.
                            bool hideEmailDialog = true;
                            bool executeAction = false;
                            foreach (var action in (email as EmailSmtpPreset).References[Semantics.ACTION])
                            {
                                if ((action as ActionPreset).ShowSettingsDlg == false)
                                    hideEmailDialog = false;
                                if ((action as ActionPreset).Execute == true)
                                    executeAction = true;
                            }
                            // A preset with no executing action is not validated at all, however
                            // incomplete it is.
                            if (executeAction)
                            {
                                // Server is always required. From and To addresses are required
                                // only when some action has ShowSettingsDlg false. For example,
                                // actions {ShowSettingsDlg true, Execute true} and
                                // {ShowSettingsDlg false, Execute false} together make
                                // executeAction true and hideEmailDialog false, so both addresses
                                // must be filled.
                                if (string.IsNullOrEmpty((email as EmailSmtpPreset).Server) ||
                                    ((hideEmailDialog == false) && (string.IsNullOrEmpty((email as EmailSmtpPreset).FromAddress) || string.IsNullOrEmpty((email as EmailSmtpPreset).ToAddress))))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailSmtpError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                // This check reads the preset's own PasswordProtection and
                                // ZipPassword, separate from the component-level view properties
                                // checked for standalone email components.
                                if ((email as EmailSmtpPreset).PasswordProtection &&
                                    string.IsNullOrEmpty((email as EmailSmtpPreset).ZipPassword))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailAttachPassword"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion

                    #region Mapi
                    // MAPI presets use the same per-action flags as SMTP, but there is no server
                    // to check.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.MAPI))
                    {
                        foreach (var email in component.CurrentPreset.References[Semantics.MAPI])
                        {
                            bool hideEmailDialog = true;
                            bool executeAction = false;
                            foreach (var action in (email as EmailMapiPreset).References[Semantics.ACTION])
                            {
                                if ((action as ActionPreset).ShowSettingsDlg == false)
                                    hideEmailDialog = false;
                                if ((action as ActionPreset).Execute == true)
                                    executeAction = true;
                            }
                            if (executeAction)
                            {
                                // A recipient is required only when SendAction is
                                // SendDefaultClient and some action has ShowSettingsDlg false.
                                // Other send actions accept an empty ToAddress.
                                if ((email as EmailMapiPreset).SendAction == SendEmailAction.SendDefaultClient &&
                                    string.IsNullOrEmpty((email as EmailMapiPreset).ToAddress) &&
                                    hideEmailDialog == false)
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailMapiError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                if ((email as EmailMapiPreset).PasswordProtection &&
                                    string.IsNullOrEmpty((email as EmailMapiPreset).ZipPassword))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailAttachPassword"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion

                    #region Outlook
                    // Outlook presets are checked like MAPI ones. The recipient rule depends on
                    // the preset's ShowWindow flag instead of a send action.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.OUTLOOK))
                    {
                        foreach (var email in component.CurrentPreset.References[Semantics.OUTLOOK])
                        {
                            bool hideEmailDialog = true;
                            bool executeAction = false;
                            foreach (var action in (email as EmailOutlookPreset).References[Semantics.ACTION])
                            {
                                if ((action as ActionPreset).ShowSettingsDlg == false)
                                    hideEmailDialog = false;
                                if ((action as ActionPreset).Execute == true)
                                    executeAction = true;
                            }
                            if (executeAction)
                            {
                                // ToAddress may be empty while ShowWindow is true. With ShowWindow
                                // false and some action not showing its settings dialog, it is
                                // required. The message reuses the MAPI resource text.
                                if ((email as EmailOutlookPreset).ShowWindow == false &&
                                    string.IsNullOrEmpty((email as EmailOutlookPreset).ToAddress) &&
                                    hideEmailDialog == false)
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailMapiError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                if ((email as EmailOutlookPreset).PasswordProtection &&
                                    string.IsNullOrEmpty((email as EmailOutlookPreset).ZipPassword))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailAttachPassword"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion

                    #region OAuth
                    // OAuth presets get four checks in order: recipient, attachment password,
                    // server-location compatibility, and stored tokens for same-account use.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.OAUTH))
                    {
                        foreach (var email in component.CurrentPreset.References[Semantics.OAUTH])
                        {
                            bool hideEmailDialog = true;
                            bool executeAction = false;
                            foreach (var action in (email as EmailOAuthPreset).References[Semantics.ACTION])
                            {
                                if ((action as ActionPreset).ShowSettingsDlg == false)
                                    hideEmailDialog = false;
                                if ((action as ActionPreset).Execute == true)
                                    executeAction = true;
                            }
                            if (executeAction)
                            {
                                // The recipient rule is the same as for the other email types. The
                                // message text depends on AccountType: SameAccount selects
                                // "SameAccountOAuthError" and any other value selects
                                // "SameAccountEmptyToOAuthError".
                                if (string.IsNullOrEmpty((email as EmailOAuthPreset).ToAddress) &&
                                    hideEmailDialog == false
                                    )
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = (email as EmailOAuthPreset).AccountType == AccountUsageType.SameAccount ?
                                                                                                            App._resources["SameAccountOAuthError"].ToString() :
                                                                                                            App._resources["SameAccountEmptyToOAuthError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                if ((email as EmailOAuthPreset).PasswordProtection &&
                                    string.IsNullOrEmpty((email as EmailOAuthPreset).ZipPassword))
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["EmptyEmailAttachPassword"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                // This uses the location captured from the save preset at the
                                // start of the profile branch. A server save location accepts only
                                // the SameAccount account type.
                                if (saveLocation == NovaPDFUtils.NovaUtil.LocationType.Server && (email as EmailOAuthPreset).AccountType != AccountUsageType.SameAccount)
                                {
                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                    {
                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                        MessageText = App._resources["ServerModeOAuthError"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }.ShowDialog();
                                    return false;
                                }
                                // For SameAccount presets, each executing action requires tokens
                                // to be available, either as a temporary token file or through
                                // NovaUtil.Instance.GetPresetTokens.
                                if ((email as EmailOAuthPreset).AccountType == AccountUsageType.SameAccount)
                                {
                                    foreach (var action in (email as EmailOAuthPreset).References[Semantics.ACTION])
                                    {
                                        if ((action as ActionPreset).Execute == true)
                                        {
                                            // The path is built under the roaming application-data
                                            // folder from App.MajorVersion, App.OEMID, and
                                            // App.Host and App.Port joined by "_". It ends in a
                                            // Tokens folder and a file named with the preset Id in
                                            // "D" format (hyphenated hex digits) plus "_temp".
                                            string profileTokenFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                                                          @"\Softland\novaPDF " +
                                                                          App.MajorVersion + @"\" + App.OEMID + @"\" + App.Host +
                                                                          "_" + App.Port + @"\Tokens\Google.Apis.Auth.OAuth2.Responses.TokenResponse-" +
                                                                          (email as EmailOAuthPreset).Id.ToString("D").Replace("{","").Replace("}","") + "_temp";
                                            // When the temporary token file exists, validation
                                            // passes without asking for stored tokens.
                                            if(File.Exists(profileTokenFileName) == false)
                                            {
                                                var accessTokenData = NovaUtil.Instance.GetPresetTokens((email as EmailOAuthPreset).Id);
                                                // A null result from GetPresetTokens counts as
                                                // having no authorization for this preset, and the
                                                // save is blocked.
                                                if(accessTokenData == null)
                                                {
                                                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                                    {
                                                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                                        MessageText = App._resources["SameAccountOAuthError"].ToString(),
                                                        Owner = this,
                                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                        Icon = this.Icon
                                                    }.ShowDialog();
                                                    return false;

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #region Ftp
                    // Every linked FTP preset needs a source file unless UseOriginalSourceFile is
                    // set, and it always needs a Server. The source check comes first, so a preset
                    // missing both shows the file error.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.FTP))
                    {
                        foreach (var ftp in component.CurrentPreset.References[Semantics.FTP])
                        {
                            if ((ftp as FTPPreset).UseOriginalSourceFile == false &&
                                string.IsNullOrEmpty((ftp as FTPPreset).SourceFile))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyFTPFileError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                            if (string.IsNullOrEmpty((ftp as FTPPreset).Server))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptyFTPServerError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }
                    #endregion

                    #region Sftp
                    // SFTP presets follow the FTP rules with their own message texts. Again the
                    // source-file check runs before the server check.
                    if (component.CurrentPreset.References.ContainsKey(Semantics.SFTP))
                    {
                        foreach (var sftp in component.CurrentPreset.References[Semantics.SFTP])
                        {
                            if ((sftp as SFTPPreset).UseOriginalSourceFile == false &&
                                string.IsNullOrEmpty((sftp as SFTPPreset).SourceFile))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptySFTPFileError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                            if (string.IsNullOrEmpty((sftp as SFTPPreset).Server))
                            {
                                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                    MessageText = App._resources["EmptySFTPServerError"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                }.ShowDialog();
                                return false;
                            }
                        }
                    }
                    #endregion
                }
            }
            // Reaching this line means no blocking problem was found. That includes component
            // types with no checks here, and cases where only an account or shell warning was
            // shown.
            return true;
        }
    }
}
