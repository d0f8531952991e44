// Stand-in for the IDE SDK's engine types (PELTELOR.ElreVia.Core): the engine, projects, frame,
// commands and resources as the plug-in calls them. The host program implements them.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core
{
  public delegate void PrimaryProjectSwitchedEventHandler(IProject oldProject, IProject newProject);
  public delegate void ProjectChangedEventHandler(IProject project);

  public interface IEngine
  {
    IProjectManager Projects { get; }
    IFrame Frame { get; }
    ICommandManager CommandManager { get; }
    IResourceManager ResourceManager { get; }
    IProgressCallback StartLengthyOperation();
  }

  public interface IProject
  {
    int Handle { get; }
    string Id { get; }
    Guid ActiveApplication { get; }
    event ProjectChangedEventHandler ActiveApplicationChanged;
  }

  public interface IProjectManager
  {
    IProject PrimaryProject { get; }
    IProject[] Projects { get; }
    event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;
  }

  public interface IFrame
  {
    IView OpenView(Guid factoryGuid, string stInstance = null);
    IView[] GetViews(Guid factoryGuid);
    IView ActiveView { get; set; }
  }

  public interface ICommandManager
  {
    IStandardCommand GetBatchCommand(params string[] batchCommand);
  }

  public interface IResourceManager
  {
    string GetString(Type type, string stName);
  }

  public interface IProgressCallback
  {
    void NextTask(string stTask, int nTotal, string stUnit);
    void TaskProgress(string stInfo, int nIncrement);
    bool Abortable { get; set; }
    bool Aborting { get; }
    void Finish();
  }
}
