/*
 * Holds the settings for an action run after a PDF is saved: application path, user name,
 * password, command-line parameters, run mode and whether to start through the shell. Both
 * constructors stamp the same component Guid on the preset. The copy constructor takes every one
 * of these settings from an existing preset. Default() resets them to starting values.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
  [Serializable]
  public class AfterSaveActionPreset : Preset
  {
    public AfterSaveActionPreset()
    {
      // This Guid must stay identical to the one in the copy constructor, or presets built the two
      // ways would be tagged as different components.
      Component = new Guid("{8C373EFD-5FD6-4df6-BA79-5C1861059BF6}");
    }

    public AfterSaveActionPreset(Preset fromPreset): base(fromPreset)
    {
      Component = new Guid("{8C373EFD-5FD6-4df6-BA79-5C1861059BF6}");
      // fromPreset must really be an AfterSaveActionPreset: otherwise the `as` cast gives null and
      // the first property read below throws NullReferenceException.
      AfterSaveActionPreset afterSaveActionPreset = fromPreset as AfterSaveActionPreset;

      ApplicationFile = afterSaveActionPreset.ApplicationFile;
      UserName = afterSaveActionPreset.UserName;
      Password = afterSaveActionPreset.Password;
      CommandLineParameters = afterSaveActionPreset.CommandLineParameters;
      RunAs = afterSaveActionPreset.RunAs;
      RunFromShell = afterSaveActionPreset.RunFromShell;
    }

    /// <summary>
    /// Leaves the string settings as empty strings rather than null, except CommandLineParameters,
    /// and selects normal run mode launched through the shell.
    /// </summary>
    public override void Default()
    {
        ApplicationFile = "";
        UserName = "";
        Password = "";
        CommandLineParameters = "%1";
        RunAs = RunType.Normal;
        RunFromShell = true;
    }

    private string _applicationFile;
    public string ApplicationFile
    {
      get
      {
        return _applicationFile;
      }
      set
      {
        _applicationFile = value;
      }
    }

    private string _userName;
    public string UserName
    {
      get
      {
        return _userName;
      }
      set
      {
        _userName = value;
      }
    }

    private string _password;
    public string Password
    {
      get
      {
        return _password;
      }
      set
      {
        _password = value;
      }
    }

    private string _commandLineParameters;
    public string CommandLineParameters
    {
      get
      {
        return _commandLineParameters;
      }
      set
      {
        _commandLineParameters = value;
      }
    }

    private RunType _runAs;
    public RunType RunAs
    {
      get
      {
        return _runAs;
      }
      set
      {
        _runAs = value;
      }
    }

    private bool _runFromShell;
    public bool RunFromShell
    {
      get
      {
        return _runFromShell;
      }
      set
      {
        _runFromShell = value;
      }
    }
  }
}
