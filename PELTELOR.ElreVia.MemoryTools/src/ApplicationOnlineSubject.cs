/*
 * Tracks whether the primary project's active application is logged in and reports that flag to a
 * single subscriber. The constructor hooks the project-switch and online-manager events, then
 * replays the current primary project so the per-project handler is attached. Every event leads to
 * Check, which recomputes the flag and passes it on. Nothing is reported until Subscribe is
 * called, so the constructor's own initial Check reaches no one.
 */
using System;

namespace PELTELOR.ElreVia.MemoryTools
{
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Online;

  public sealed class ApplicationOnlineSubject : IDisposable
  {
    private IProject watchedProject;
    private Action<bool> subscriber;

    public ApplicationOnlineSubject() {
      APEnvironment.Engine.Projects.PrimaryProjectSwitched += PrimaryProjectSwitched;
      APEnvironment.OnlineMgr.ApplicationStateChanged += ApplicationStateChanged;
      APEnvironment.OnlineMgr.AfterApplicationLogin += AfterApplicationLogin;
      APEnvironment.OnlineMgr.AfterApplicationLogout += AfterApplicationLogout;
      this.PrimaryProjectSwitched(null, APEnvironment.Engine.Projects.PrimaryProject);
    }

    private void AfterApplicationLogout(object sender, OnlineEventArgs e) {
      Check();
    }

    private void AfterApplicationLogin(object sender, OnlineEventArgs e) {
      Check();
    }

    private void ApplicationStateChanged(object sender, OnlineEventArgs e) {
      Check();
    }

    /// <summary>
    /// Moves the handler from the previous project to the new one, so the old project stops
    /// triggering Check. The new project may be null, in which case nothing is attached.
    /// </summary>
    private void PrimaryProjectSwitched(IProject oldProject, IProject newProject) {
      if (this.watchedProject != null) {
        this.watchedProject.ActiveApplicationChanged -= ActiveApplicationChanged;
      }

      this.watchedProject = newProject;

      if (this.watchedProject != null) {
        this.watchedProject.ActiveApplicationChanged += ActiveApplicationChanged;
      }

      Check();
    }

    private void ActiveApplicationChanged(IProject project) {
      Check();
    }

    public void Dispose() {
      if (this.watchedProject != null) {
        this.watchedProject.ActiveApplicationChanged -= ActiveApplicationChanged;
      }

      APEnvironment.Engine.Projects.PrimaryProjectSwitched -= PrimaryProjectSwitched;
      APEnvironment.OnlineMgr.ApplicationStateChanged -= ApplicationStateChanged;
      APEnvironment.OnlineMgr.AfterApplicationLogin -= AfterApplicationLogin;
      APEnvironment.OnlineMgr.AfterApplicationLogout -= AfterApplicationLogout;
    }

    public static bool IsActiveApplicationOnline {
      get {
        // Returns false when there is no primary project, no online application for the active
        // GUID, or that application is not logged in.
        var project = APEnvironment.Engine.Projects.PrimaryProject;
        if (project == null) { return false; }
        var guid = project.ActiveApplication;
        var onlineApplication = APEnvironment.OnlineMgr.GetApplication(guid);
        return onlineApplication != null && onlineApplication.IsLoggedIn;
      }
    }

    private void Check() {
      // The value is recomputed on every event with no change detection, so the subscriber may
      // receive the same value repeatedly.
      this.subscriber?.Invoke(IsActiveApplicationOnline);
    }

    public void Subscribe(Action<bool> action) {
      // Only one subscriber is allowed and a second call throws. Passing null leaves the slot
      // empty, so a later call still succeeds.
      if (this.subscriber != null) {
        throw new InvalidOperationException();
      }
      this.subscriber = action;
    }
  }
}
