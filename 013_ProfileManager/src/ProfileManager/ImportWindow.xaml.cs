/*
 * Turns profiles read from an import file into the link-and-preset trees the service stores, and
 * runs the import window's controls. Preset bodies are XML strings edited with plain substring
 * search: read, replace, remove or append one element by tag. The tree edits add default
 * references, merge presets, email presets and layout page fields, each working on a
 * PresetTreeData's Links and Presets lists. They share the window's service client, the
 * saveMergeAssociation map and the importAsCurrentUser flag. The list and button handlers toggle a
 * profile's public flag both in the INI parser's key pairs and in ProfilesList, keeping the two in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using WAFramework;
using MergeData = NovaPDFComponent.MergeComponentNamespace;
using NovaPDFComponent.ActionComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;

namespace ProfileManager
{
    public partial class ImportProfilesWindow : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// For each of the metadata, user-tag and save-rule semantics, links the service's
        /// contextual preset when the tree has no link for it. Only when a link was added does it
        /// append the matching flag from defaultProfile to the first preset holding a
        /// NovaProfilePreset element. A tree that already links a semantic keeps its own setting
        /// untouched. defaultProfile must be a NovaProfilePreset, since the "as" cast gives null
        /// otherwise and reading the flag would throw.
        /// </summary>
        private void AddDefaultReferences(Preset defaultProfile, ServiceClient.WAFService.PresetTreeData profileTree, ImportProfile profile)
        {
            if(TryAddDefaultReference(profileTree, Semantics.METADATA, profile))
            {
                foreach(ServiceClient.WAFService.Preset preset in profileTree.Presets)
                {
                    // The break means only the first profile preset in the tree gets the flag.
                    if(preset.Data.Contains("<NovaProfilePreset"))
                    {
                        preset.Data = AddPresetXmlData("NovaProfilePreset", preset.Data, "AddXMPMetadata", (defaultProfile as NovaProfilePreset).AddXMPMetadata ? "true" : "false");
                        break;
                    }
                }
            }

            if (TryAddDefaultReference(profileTree, Semantics.USER_TAGS, profile))
            {
                foreach (ServiceClient.WAFService.Preset preset in profileTree.Presets)
                {
                    if (preset.Data.Contains("<NovaProfilePreset"))
                    {
                        preset.Data = AddPresetXmlData("NovaProfilePreset", preset.Data, "AddUserTags", (defaultProfile as NovaProfilePreset).AddUserTags ? "true" : "false");
                        break;
                    }
                }
            }

            if (TryAddDefaultReference(profileTree, Semantics.SAVE_RULES, profile))
            {
                foreach (ServiceClient.WAFService.Preset preset in profileTree.Presets)
                {
                    if (preset.Data.Contains("<NovaProfilePreset"))
                    {
                        preset.Data = AddPresetXmlData("NovaProfilePreset", preset.Data, "AddSaveRules", (defaultProfile as NovaProfilePreset).AddSaveRules ? "true" : "false");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when it added a new link. It returns false both when the semantic is
        /// already linked and when the service has no contextual preset for it, so callers write a
        /// flag only for references they created.
        /// </summary>
        private bool TryAddDefaultReference(ServiceClient.WAFService.PresetTreeData profileTree, string semantic, ImportProfile profile)
        {
            bool foundSemantic = false;
            foreach (ServiceClient.WAFService.Link link in profileTree.Links)
            {
                if(link.Semantic == semantic)
                {
                    foundSemantic = true;
                    break;
                }
            }

            if(!foundSemantic)
            {
                ServiceClient.WAFService.GuidPath presetPath = new ServiceClient.WAFService.GuidPath();
                // The lookup path is the profile semantic, a slash, then the requested semantic.
                presetPath.Guids = (Collection<Guid>)NovaUtil.Instance.GetCurrentStatePath(Semantics.PROFILE + "/" + semantic);
                ServiceClient.WAFService.Preset preset = client.GetContextualPreset(presetPath, App.OEMID);

                if(preset != null)
                {
                    // The new link hangs off the profile itself, with the profile ID as context
                    // and no parent link.
                    profileTree.Links.Add(new ServiceClient.WAFService.Link { ParentId = profile.ID, ChildId = preset.Id, LinkId = Guid.NewGuid(), ParentLinkId = Guid.Empty, Semantic = semantic, Context = profile.ID });
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tells whether an imported profile belongs to someone other than its recorded owner. With
        /// importAsCurrentUser set, it compares the profile's user name and domain with the account
        /// running the window. Otherwise it asks the service for the stored preset and its owner. A
        /// missing preset, a missing owner, or any mismatch in name, domain or user ID counts as
        /// different.
        /// </summary>
        private bool IsDifferentUser(ImportProfile importProfile)
        {
            ServiceClient.WAFService.User user;
            if (importAsCurrentUser)
            {
                if (importProfile.UserName != Environment.UserName ||
                    importProfile.Domain != Environment.UserDomainName)
                {
                    return true;
                }
            }
            else
            {
                ServiceClient.WAFService.Preset profile = client.GetPreset(importProfile.ID, App.OEMID);
                if (profile != null)
                {
                    user = client.GetUser(profile.Owner, App.OEMID);
                    if (user != null)
                    {
                        if (user.Name != importProfile.UserName ||
                            user.Domain != importProfile.Domain ||
                            user.Id != importProfile.UserId)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes every link with the given semantic, together with each preset that such a link
        /// points to as its child.
        /// </summary>
        private void RemoveLinkPreset(ServiceClient.WAFService.PresetTreeData treeData, string semantic)
        {
            // Both loops walk ToList copies so that removing from treeData.Links and
            // treeData.Presets does not disturb the enumeration.
            List<ServiceClient.WAFService.Link> links = treeData.Links.ToList();
            foreach (ServiceClient.WAFService.Link link in links)
            {
                if (link.Semantic == semantic)
                {
                    treeData.Links.Remove(link);
                    List<ServiceClient.WAFService.Preset> presets = treeData.Presets.ToList();
                    foreach (ServiceClient.WAFService.Preset preset in presets)
                    {
                        if (preset.Id == link.ChildId)
                        {
                            treeData.Presets.Remove(preset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every save link whose preset neither prompts for a location (PromptSaveType None or
        /// Os) nor overwrites (FileExistsAction AppendToExisting or InsertBefore), links a merge
        /// preset to the same parent and turns merging on. For example, AppendToExisting gives
        /// MergeType AppendAtTheEnd, and InsertBefore gives InsertAtTheBeginning.
        /// </summary>
        private void TryAddingMergeOptions(ServiceClient.WAFService.PresetTreeData treeData)
        {
            List<ServiceClient.WAFService.Link> links = treeData.Links.ToList();
            foreach (ServiceClient.WAFService.Link link in links)
            {
                if (link.Semantic == Semantics.SAVE)
                {
                    List<ServiceClient.WAFService.Preset> presets = treeData.Presets.ToList();
                    foreach (ServiceClient.WAFService.Preset preset in presets)
                    {
                        if (preset.Id == link.ChildId)
                        {
                            string promptSaveType = GetPresetXmlData(preset.Data, "PromptSaveType");
                            if (promptSaveType == "None" || promptSaveType == "Os")
                            {
                                string fileExistsAction = GetPresetXmlData(preset.Data, "FileExistsAction");
                                if (fileExistsAction == "AppendToExisting" || fileExistsAction == "InsertBefore")
                                {
                                    // saveMergeAssociation maps a save preset ID to the merge
                                    // preset built for it. Profiles that share one save preset
                                    // therefore reuse a single merge preset instead of creating
                                    // and saving another.
                                    if (saveMergeAssociation.ContainsKey(preset.Id))
                                    {
                                        treeData.Links.Add(new ServiceClient.WAFService.Link { ParentId = link.ParentId, ChildId = saveMergeAssociation[preset.Id], Semantic = Semantics.MERGE, Context = link.ParentId, LinkId = Guid.NewGuid() });
                                    }
                                    else
                                    {
                                        MergeData.MergePreset mergePreset = new MergeData.MergePreset()
                                        {
                                            IsDefault = false,
                                            IsRoot = false,
                                            IsPrivate = preset.IsPrivate,
                                            Id = Guid.NewGuid(),
                                            IsTemporary = preset.IsTemporary
                                        };

                                        // Default() runs before the specific fields so that the
                                        // merge type and password set below are not reset.
                                        mergePreset.Default();
                                        if (fileExistsAction == "AppendToExisting")
                                        {
                                            mergePreset.MergeType = MergeData.MergeType.AppendAtTheEnd;
                                        }
                                        else
                                        {
                                            mergePreset.MergeType = MergeData.MergeType.InsertAtTheBeginning;
                                        }

                                        mergePreset.PDFPassword = GetPresetXmlData(preset.Data, "PDFPassword");

                                        treeData.Links.Add(new ServiceClient.WAFService.Link { ParentId = link.ParentId, ChildId = mergePreset.Id, Semantic = Semantics.MERGE, Context = link.ParentId, LinkId = Guid.NewGuid() });
                                        // The merge preset is stored through SavePreset rather
                                        // than added to treeData.Presets, so the tree refers to it
                                        // only by the link's ChildId.
                                        NovaUtil.Instance.SavePreset(mergePreset, true);
                                        saveMergeAssociation.Add(preset.Id, mergePreset.Id);
                                    }

                                    // Unlike AddDefaultReferences, this loop has no break, so
                                    // every profile preset in the tree receives an EnableMerge
                                    // element.
                                    foreach (ServiceClient.WAFService.Preset newPreset in treeData.Presets)
                                    {
                                        if (newPreset.Data.Contains("<NovaProfilePreset"))
                                        {
                                            newPreset.Data = AddPresetXmlData("NovaProfilePreset", newPreset.Data, "EnableMerge", "true");
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each "send email" preset in the tree as a MAPI or SMTP preset. It copies
        /// settings from the preset's "email template" and "smtp" children, then emits one
        /// serialized copy per "email recipient" child, each with that recipient's addresses. A
        /// send link without recipient children adds nothing, and the returned list is empty when
        /// the tree has no send links.
        /// </summary>
        private List<NewEmailData> GenerateNewEmailPreset(ServiceClient.WAFService.PresetTreeData treeData, string profileName)
        {
            Preset emailPreset = new Preset();
            Preset deletePreset = null;
            List<NewEmailData> newPresets = new List<NewEmailData>();
            string semantic = string.Empty, sendAction = string.Empty;
            bool deletePresetAdded = false;
            List<ServiceClient.WAFService.Link> links = treeData.Links.ToList(), links2;

            foreach (ServiceClient.WAFService.Link link in links)
            {
                if (link.Semantic == "send email")
                {
                    foreach (ServiceClient.WAFService.Preset preset in treeData.Presets)
                    {
                        if (preset.Id == link.ChildId)
                        {
                            string presetData = preset.Data;

                            sendAction = GetPresetXmlData(presetData, "SendAction");

                            // OpenDefaultClient and SendDefaultClient map to a MAPI preset. Any
                            // other SendAction, including an empty one, maps to SMTP.
                            if (sendAction.Equals("OpenDefaultClient") || sendAction.Equals("SendDefaultClient"))
                            {
                                emailPreset = new EmailMapiPreset();
                                semantic = Semantics.MAPI;
                                if (sendAction.Equals("OpenDefaultClient"))
                                {
                                    (emailPreset as EmailMapiPreset).SendAction = SendEmailAction.OpenDefaultClient;
                                }
                                else (emailPreset as EmailMapiPreset).SendAction = SendEmailAction.SendDefaultClient;
                            }
                            else
                            {
                                emailPreset = new EmailSmtpPreset();
                                semantic = Semantics.SMTP;
                            }

                            emailPreset.Id = Guid.NewGuid();
                            emailPreset.Metadata.Name = GetPresetXmlData(GetPresetXmlData(presetData, "Metadata"), "Name");
                            emailPreset.Metadata.Author = GetPresetXmlData(GetPresetXmlData(presetData, "Metadata"), "Author");
                            emailPreset.Metadata.Description = GetPresetXmlData(GetPresetXmlData(presetData, "Metadata"), "Description");
                            emailPreset.IsTemporary = false;
                            emailPreset.IsPrivate = Convert.ToBoolean(GetPresetXmlData(presetData, "IsPrivate"));
                            emailPreset.Creator = GetPresetXmlData(presetData, "Creator").Equals("Administrator") ? PresetCreator.Administrator : PresetCreator.User;
                            break;
                        }
                    }

                    // Resets the delete preset for each send link. deletePresetAdded is never
                    // cleared, though, so at most one delete preset is built per call.
                    deletePreset = null;
                    links2 = treeData.Links.ToList();

                    foreach (ServiceClient.WAFService.Link link2 in links2)
                    {
                        // Children are matched by link semantic and by having the send email
                        // preset as their parent. Convert.ToBoolean throws FormatException when a
                        // tag is missing, because GetPresetXmlData then returns an empty string.
                        if (link2.Semantic == "email template" && link.ChildId == link2.ParentId)      
                        {
                            foreach (ServiceClient.WAFService.Preset preset in treeData.Presets)
                            {
                                if (preset.Id == link2.ChildId)
                                {
                                    if (emailPreset is EmailMapiPreset)
                                    {
                                        (emailPreset as EmailMapiPreset).Compress = Convert.ToBoolean(GetPresetXmlData(preset.Data, "Compress"));
                                        (emailPreset as EmailMapiPreset).ChangeExtension = Convert.ToBoolean(GetPresetXmlData(preset.Data, "ChangeExtension"));
                                        (emailPreset as EmailMapiPreset).ExtensionText = GetPresetXmlData(preset.Data, "ExtensionText");
                                        (emailPreset as EmailMapiPreset).AttachPDF = Convert.ToBoolean(GetPresetXmlData(preset.Data, "AttachPDF"));
                                        (emailPreset as EmailMapiPreset).LookupAddress = Convert.ToBoolean(GetPresetXmlData(preset.Data, "LookupAddress"));
                                        (emailPreset as EmailMapiPreset).AttachOtherFiles = Convert.ToBoolean(GetPresetXmlData(preset.Data, "AttachOtherFiles"));
                                        (emailPreset as EmailMapiPreset).OtherFiles = GetPresetXmlData(preset.Data, "OtherFiles");
                                        (emailPreset as EmailMapiPreset).Subject = GetPresetXmlData(preset.Data, "Subject");
                                        (emailPreset as EmailMapiPreset).Body = GetPresetXmlData(preset.Data, "Body");
                                    }
                                    else
                                    {
                                        (emailPreset as EmailSmtpPreset).Compress = Convert.ToBoolean(GetPresetXmlData(preset.Data, "Compress"));
                                        (emailPreset as EmailSmtpPreset).ChangeExtension = Convert.ToBoolean(GetPresetXmlData(preset.Data, "ChangeExtension"));
                                        (emailPreset as EmailSmtpPreset).ExtensionText = GetPresetXmlData(preset.Data, "ExtensionText");
                                        (emailPreset as EmailSmtpPreset).AttachPDF = Convert.ToBoolean(GetPresetXmlData(preset.Data, "AttachPDF"));
                                        (emailPreset as EmailSmtpPreset).LookupAddress = Convert.ToBoolean(GetPresetXmlData(preset.Data, "LookupAddress"));
                                        (emailPreset as EmailSmtpPreset).AttachOtherFiles = Convert.ToBoolean(GetPresetXmlData(preset.Data, "AttachOtherFiles"));
                                        (emailPreset as EmailSmtpPreset).OtherFiles = GetPresetXmlData(preset.Data, "OtherFiles");
                                        (emailPreset as EmailSmtpPreset).Subject = GetPresetXmlData(preset.Data, "Subject");
                                        (emailPreset as EmailSmtpPreset).Body = GetPresetXmlData(preset.Data, "Body");
                                    }

                                    // A template with DeletePDF true produces an after-save-delete
                                    // preset. Its name is the profile name followed by a resource
                                    // string, and it copies the email preset's author, privacy and
                                    // creator.
                                    if (!deletePresetAdded && Convert.ToBoolean(GetPresetXmlData(preset.Data, "DeletePDF")))
                                    {
                                        deletePresetAdded = true;
                                        deletePreset = new AfterSaveDeletePreset();
                                        deletePreset.Id = Guid.NewGuid();
                                        deletePreset.Metadata.Name = profileName + " " + App._resources["*AFTERSAVEDELETEN-Original"].ToString();
                                        deletePreset.Metadata.Author = emailPreset.Metadata.Author;
                                        deletePreset.Metadata.Description = App._resources["*AFTERSAVEDELETED-Original"].ToString();
                                        deletePreset.IsTemporary = false;
                                        deletePreset.IsPrivate = emailPreset.IsPrivate;
                                        deletePreset.Creator = emailPreset.Creator;
                                        (deletePreset as AfterSaveDeletePreset).DeleteOriginalSourceFile = true;
                                    }

                                    break;
                                }
                            }
                        }

                        // SMTP server settings apply only when the email preset is SMTP. An empty
                        // Port makes Convert.ToInt32 throw.
                        if (emailPreset is EmailSmtpPreset && link2.Semantic == "smtp" && link.ChildId == link2.ParentId)
                        {
                            foreach (ServiceClient.WAFService.Preset preset in treeData.Presets)
                            {
                                if (preset.Id == link2.ChildId)
                                {
                                    (emailPreset as EmailSmtpPreset).Server = GetPresetXmlData(preset.Data, "Server");
                                    (emailPreset as EmailSmtpPreset).Port = Convert.ToInt32(GetPresetXmlData(preset.Data, "Port"));
                                    (emailPreset as EmailSmtpPreset).RequiresSSL = Convert.ToBoolean(GetPresetXmlData(preset.Data, "RequiresSSL"));
                                    (emailPreset as EmailSmtpPreset).RequiresTLS = Convert.ToBoolean(GetPresetXmlData(preset.Data, "RequiresTLS"));
                                    (emailPreset as EmailSmtpPreset).AuthenticationRequired = Convert.ToBoolean(GetPresetXmlData(preset.Data, "AuthenticationRequired"));
                                    (emailPreset as EmailSmtpPreset).Account = GetPresetXmlData(preset.Data, "Account");
                                    (emailPreset as EmailSmtpPreset).Password = GetPresetXmlData(preset.Data, "Password");
                                    break;
                                }
                            }
                        }
                    }

                    Preset newEmailPreset = new Preset();
                    foreach (ServiceClient.WAFService.Link link2 in links2)
                   {
                        if (link2.Semantic == "email recipient" && link.ChildId == link2.ParentId)      
                        {
                            foreach (ServiceClient.WAFService.Preset preset in treeData.Presets)
                            {
                                if (preset.Id == link2.ChildId)
                                {
                                    if (emailPreset is EmailMapiPreset)
                                    {
                                        // The copy constructor carries over the template and
                                        // server settings. The new Id keeps each recipient copy
                                        // distinct.
                                        newEmailPreset = new EmailMapiPreset(emailPreset as EmailMapiPreset);
                                        newEmailPreset.Id = Guid.NewGuid();
                                        (newEmailPreset as EmailMapiPreset).FromAddress = GetPresetXmlData(preset.Data, "FromAddress");
                                        (newEmailPreset as EmailMapiPreset).ToAddress = GetPresetXmlData(preset.Data, "ToAddress");
                                        (newEmailPreset as EmailMapiPreset).CCAddress = GetPresetXmlData(preset.Data, "CCAddress");
                                        (newEmailPreset as EmailMapiPreset).BCCAddress = GetPresetXmlData(preset.Data, "BCCAddress");
                                    }
                                    else if (emailPreset is EmailSmtpPreset)
                                    {
                                        newEmailPreset = new EmailSmtpPreset(emailPreset as EmailSmtpPreset);
                                        newEmailPreset.Id = Guid.NewGuid();
                                        (newEmailPreset as EmailSmtpPreset).FromAddress = GetPresetXmlData(preset.Data, "FromAddress");
                                        (newEmailPreset as EmailSmtpPreset).ToAddress = GetPresetXmlData(preset.Data, "ToAddress");
                                        (newEmailPreset as EmailSmtpPreset).CCAddress = GetPresetXmlData(preset.Data, "CCAddress");
                                        (newEmailPreset as EmailSmtpPreset).BCCAddress = GetPresetXmlData(preset.Data, "BCCAddress");
                                    }

                                    // The delete preset is attached only to the first recipient
                                    // entry after it was built. Nulling it afterwards keeps later
                                    // recipients from carrying a second copy.
                                    newPresets.Add(new NewEmailData() { EmailPreset = NovaUtil.Instance.SerializePreset(newEmailPreset, false), Semantic = semantic, Creator = emailPreset.Creator, DeletePreset = (deletePreset == null ? null : NovaUtil.Instance.SerializePreset(deletePreset, false)) });
                                    deletePreset = null;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return newPresets;
        }

        /// <summary>
        /// Builds a temporary action preset from the contextual default at profile/generate/action.
        /// It is named after parentPreset, stops on failure and takes the parent's privacy and the
        /// given creator. The result is serialized into the service's preset form.
        /// </summary>
        private ServiceClient.WAFService.Preset AddActionPreset(ServiceClient.WAFService.Preset parentPreset, PresetCreator creator)
        {
            ActionPreset actionPreset = NovaUtil.CreateNewContextualPreset(Semantics.PROFILE + "/" + Semantics.GENERATE + "/" + Semantics.ACTION) as ActionPreset;
            actionPreset.ActionName = parentPreset.Name;
            actionPreset.FailAction = FailActionType.Stop;
            actionPreset.IsDefault = false;
            actionPreset.IsTemporary = true;
            actionPreset.IsPrivate = parentPreset.IsPrivate;
            actionPreset.Creator = creator;
            actionPreset.Id = Guid.NewGuid();
            actionPreset.AllowRemoval = true;

            return NovaUtil.Instance.SerializePreset(actionPreset, false);
        }

        /// <summary>
        /// Returns the text between the first opening tag and the first closing tag, or an empty
        /// string when the opening tag is absent. Only bare tags without attributes are found, and
        /// nested elements are read by applying it twice, as done for Metadata/Name. For example,
        /// with "&lt;Port&gt;25&lt;/Port&gt;" and tag Port: start = 0 + 4 + 2 = 6, end = 8, giving
        /// "25".
        /// </summary>
        private string GetPresetXmlData(string presetData, string xmlTag)
        { 
            if (presetData.IndexOf("<" + xmlTag + ">") > -1)
            {
                int startIndexMark = presetData.IndexOf("<" + xmlTag + ">") + xmlTag.Length + 2;
                int endIndexMark = presetData.IndexOf("</" + xmlTag + ">");

                return presetData.Substring(startIndexMark, endIndexMark - startIndexMark);
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the content of the first occurrence of the element, keeping both tags, and
        /// returns an empty string when the opening tag is absent.
        /// </summary>
        private string UpdatePresetXmlData(string presetData, string xmlTag, string newValue)
        {
            if (presetData.IndexOf("<" + xmlTag + ">") > -1)
            {
                int startIndexMark = presetData.IndexOf("<" + xmlTag + ">") + xmlTag.Length + 2;
                int endIndexMark = presetData.IndexOf("</" + xmlTag + ">");

                return presetData.Substring(0, startIndexMark) + newValue + presetData.Substring(endIndexMark);
            }
            return string.Empty;
        }

        /// <summary>
        /// Removes the first occurrence of the element in one of three forms: with content,
        /// self-closed with a space, or self-closed without one. It also trims whitespace after it,
        /// since TrimStart with an empty array trims white space. It returns an empty string when
        /// none of the forms is found.
        /// </summary>
        private string RemovePresetXmlData(string presetData, string xmlTag)
        {
            if (presetData.IndexOf("<" + xmlTag + ">") > -1)
            {
                int startIndexMark = presetData.IndexOf("<" + xmlTag + ">");
                // Adding the tag length plus 3 (for "</" and ">") moves past the whole closing
                // tag. For example, with tag Odd the closing tag "</Odd>" is 6 characters long.
                int endIndexMark = presetData.IndexOf("</" + xmlTag + ">") + xmlTag.Length + 3;

                return presetData.Substring(0, startIndexMark) + presetData.Substring(endIndexMark).TrimStart(new char[] { });
            }
            else if (presetData.IndexOf("<" + xmlTag + " />") > -1)
            {
                int startIndexMark = presetData.IndexOf("<" + xmlTag + " />");
                // "<tag />" is the tag length plus 4 characters. The form without a space, below,
                // is the tag length plus 3.
                int endIndexMark = startIndexMark + xmlTag.Length + 4;

                return presetData.Substring(0, startIndexMark) + presetData.Substring(endIndexMark).TrimStart(new char[] { });
            }
            else if (presetData.IndexOf("<" + xmlTag + "/>") > -1)
            {
                int startIndexMark = presetData.IndexOf("<" + xmlTag + "/>");
                int endIndexMark = startIndexMark + xmlTag.Length + 3;

                return presetData.Substring(0, startIndexMark) + presetData.Substring(endIndexMark).TrimStart(new char[] { });
            }
            return string.Empty;  
        }

        /// <summary>
        /// Inserts a new element just before the closing tag of the named root element, indented by
        /// two spaces and followed by a newline. The closing tag must exist, because IndexOf
        /// otherwise returns -1 and Substring throws.
        /// </summary>
        private string AddPresetXmlData(string presetName, string presetData, string xmlTag, string value)
        {
            int indexOfPresetNameTag = presetData.IndexOf("</" + presetName + ">");
            return presetData.Substring(0, indexOfPresetNameTag) + "  <" + xmlTag + ">" + value + "</" + xmlTag + ">" + Environment.NewLine + presetData.Substring(indexOfPresetNameTag);
        }

        /// <summary>
        /// Turns the layout preset's separate page flags into one Pages value. Flags are checked in
        /// the order All, First, Last, Odd, Even, and the first true one wins. If none is true, the
        /// result is Range with the RangePages text. For example, AllPages false, FirstPage false
        /// and LastPage true give Last. It then drops the old flag elements and appends RangePages
        /// plus the ShowOnForm defaults.
        /// </summary>
        private string UpdateLayoutPresetXMLData(string presetData)
        {
            PagesType pages = PagesType.All;
            string rangeNumber = string.Empty;

            // Each flag must be present and hold a boolean string, or Convert.ToBoolean throws.
            if (!Convert.ToBoolean(GetPresetXmlData(presetData, "AllPages")))
            {
                if (!Convert.ToBoolean(GetPresetXmlData(presetData, "FirstPage")))
                {
                    if (!Convert.ToBoolean(GetPresetXmlData(presetData, "LastPage")))
                    {
                        if (!Convert.ToBoolean(GetPresetXmlData(presetData, "OddPage")))
                        {
                            if (!Convert.ToBoolean(GetPresetXmlData(presetData, "EvenPage")))
                            {
                                pages = PagesType.Range;
                                rangeNumber = GetPresetXmlData(presetData, "RangePages");
                            }
                            else
                            {
                                pages = PagesType.Even;
                            }
                        }
                        else
                        {
                            pages = PagesType.Odd;
                        }
                    }
                    else
                    {
                        pages = PagesType.Last;
                    }
                }
                else
                {
                    pages = PagesType.First;
                }
            }

            presetData = RemovePresetXmlData(presetData, "AllPages");
            presetData = RemovePresetXmlData(presetData, "FirstPage");
            presetData = RemovePresetXmlData(presetData, "LastPage");
            presetData = RemovePresetXmlData(presetData, "OddPage");
            presetData = RemovePresetXmlData(presetData, "EvenPage");
            presetData = RemovePresetXmlData(presetData, "RangePages");

            // Pages is written as the enum's integer value and must already exist as an element so
            // it can be updated in place.
            presetData = UpdatePresetXmlData(presetData, "Pages", ((int)pages).ToString());

            // RangePages is added back with an empty value unless the Range case set it.
            presetData = AddPresetXmlData("LayoutsPreset", presetData, "RangePages", rangeNumber);
            presetData = AddPresetXmlData("LayoutsPreset", presetData, "ShowOnFormHeight", "0");
            presetData = AddPresetXmlData("LayoutsPreset", presetData, "ShowOnFormWidth", "0");
            presetData = AddPresetXmlData("LayoutsPreset", presetData, "ShowOnFormID", "-1");

            return presetData;
        }

        /// <summary>
        /// Folds the bytes into a running checksum in chunks of 1024, passing each chunk's result
        /// in as the start of the next. For example, 2500 bytes give chunks of 1024, 1024 and 452,
        /// and exactly 1024 bytes give one call made after the loop. An empty array returns 0.
        /// </summary>
        public uint ComputeCRC32(byte[] fileBytes)
        {
            int count = fileBytes.Length;
            uint startCRC = 0;
            int startIndex = 0;
            while (count > 1024)
            {
                startCRC = GetCheckSum(startCRC, fileBytes, startIndex, 1024);
                count = count - 1024;
                startIndex = startIndex + 1024;
            };

            if (count > 0)
            {
                startCRC = GetCheckSum(startCRC, fileBytes, startIndex, count);
            }

            return startCRC;
        }

        /// <summary>
        /// Adds the chunk as 32-bit words read in machine byte order, then adds any leftover 1 to 3
        /// bytes singly. Every wrap past uint.MaxValue is counted and added back at the end before
        /// the result is complemented. For example, a start of 0 and the bytes 1,0,0,0 on a
        /// little-endian machine give a total of 1 and return ~1 = 0xFFFFFFFE.
        /// </summary>
        private uint GetCheckSum(uint  startCRC, byte[] array, int startIndex, int count)
        {
            uint total = startCRC;
            uint previousValue = 0;
            uint numberOfCarries = 0;
            while (count > 3)
            {
                total = total + BitConverter.ToUInt32(array, startIndex);
                startIndex += 4;
                count -= 4;
                // A sum smaller than the previous one means the unsigned addition wrapped.
                // previousValue starts at 0, so the first addition never counts as a wrap.
                if (total < previousValue)
                {
                    numberOfCarries++;
                }
                previousValue = total;
            }

            while (count > 0)
            {
                total = total + array[startIndex];
                startIndex++;
                count--;
                if (total < previousValue)
                {
                    numberOfCarries++;
                }
                previousValue = total;
            }

            total += numberOfCarries;
            return ~total;
        }

        /// <summary>
        /// Tells the shared cancel handler about this window before closing it.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.controlsManagement.CancelHandler.Cancel(this);
            this.Close();
        }

        /// <summary>
        /// Non-admin users get the whole public/private button group disabled. Admins importing
        /// Version7 data see the button that would change the selected profile's state enabled.
        /// With no ImportProfile selected, both buttons are off. The cancel handler is notified on
        /// every path.
        /// </summary>
        private void PublicProfilesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsAdminMode)
            {
                PublicPrivateButtons.IsEnabled = false;
            }
            else if(ImportingVersion == Version.Version7 && (sender as ListView).SelectedItem is ImportProfile)
            {
                IniParser.SectionPair sp;
                sp.Key = "PublicProfile";
                sp.Section = ((sender as ListView).SelectedItem as ImportProfile).ProfileName;
                // The "PublicProfile" key in the profile's INI section holds "0" for private, so
                // only the Public button is offered then.
                if (parser.keyPairs[sp].ToString() == "0")
                {
                    PublicProfileButton.IsEnabled = true;
                    PrivateProfileButton.IsEnabled = false;
                }
                else
                {
                    PublicProfileButton.IsEnabled = false;
                    PrivateProfileButton.IsEnabled = true;
                }
            }
            else if(ImportingVersion == Version.Version7)
            {
                PublicProfileButton.IsEnabled = false;
                PrivateProfileButton.IsEnabled = false;
            }
            
            MainWindow.controlsManagement.CancelHandler.Cancel(this);
        }

        /// <summary>
        /// Marks the selected profile public in both the INI key pairs and ProfilesList, so the two
        /// stay in step, then swaps which button is enabled.
        /// </summary>
        private void PublicProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair sp;
            sp.Key = "PublicProfile";
            sp.Section = (PublicProfilesListView.SelectedItem as ImportProfile).ProfileName;
            parser.keyPairs[sp] = "1";

            ProfilesList[getProfile(sp.Section)].IsPublic = true;

            PublicProfileButton.IsEnabled = false;
            PrivateProfileButton.IsEnabled = true;
        }

        /// <summary>
        /// Mirror of PublicProfileButton_Click: writes "0", clears IsPublic and re-enables only the
        /// Public button.
        /// </summary>
        private void PrivateProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair sp;
            sp.Key = "PublicProfile";
            sp.Section = (PublicProfilesListView.SelectedItem as ImportProfile).ProfileName;
            parser.keyPairs[sp] = "0";

            ProfilesList[getProfile(sp.Section)].IsPublic = false;

            PublicProfileButton.IsEnabled = true;
            PrivateProfileButton.IsEnabled = false;
        }

        /// <summary>
        /// Linear search returning the index of the first profile whose name matches exactly
        /// (ordinal, case-sensitive), or -1 when none does.
        /// </summary>
        public int getProfile(string name)
        {
            for (int i = 0; i < ProfilesList.Count; i++)
            {
                if (ProfilesList[i].ProfileName.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears IsOpened when the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            IsOpened = false;
        }
     
        /// <summary>
        /// Enables OK only after a successful read. A failed read leaves OK as it was.
        /// </summary>
        private void LoadFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (ReadImportFile())
            {
                OkButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pressing Return in the file name box reads the file the same way the load button does,
        /// and moves focus to the browse button on failure.
        /// </summary>
        private void ImportFileNameTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marking every key-up handled stops the bubbling KeyUp from reaching ordinary
            // handlers, not only for Return.
            e.Handled = true;

            if (sender is TextBox && e.Key == Key.Return)
            {
                if (ReadImportFile())
                {
                    OkButton.IsEnabled = true;
                }
                else
                {
                    BrowseImportFileButton.Focus();
                }
            }
        }

    }
}
