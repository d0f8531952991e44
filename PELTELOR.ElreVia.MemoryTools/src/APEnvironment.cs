using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.MemoryTools
{
  using PELTELOR.ElreVia.InputAssistant;
  using PELTELOR.ElreVia.Core.Online;
  using PELTELOR.ElreVia.LanguageModelUtilities;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.TargetSettings;
  using PELTELOR.ElreVia.Core.Options;
  using PELTELOR.ElreVia.Core.Messages;

  /// <summary>
  /// Simplifies access to AP features like online manager, language model manager, ...
  /// </summary>
  static class APEnvironment
  {
    static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

    /// <summary>
    /// Gets the single instance of the <see cref="IEngine"/>.
    /// </summary>
    /// <value>The engine.</value>
    public static IEngine Engine {
      get {
        return s_bag.Value.EngineProvider.Value;
      }
    }

    /// <summary>
    /// Gets the single instance of the <see cref="IOnlineManager"/>.
    /// </summary>
    /// <value>The online MGR.</value>
    public static IOnlineManager OnlineMgr {
      get { return s_bag.Value.OnlineMgrProvider.Value; }
    }

    /// <summary>
    /// Gets the single instance of the <see cref="ILanguageModelManager29"/>.
    /// </summary>
    /// <value>The language model MGR.</value>
    public static ILanguageModelManager29 LanguageModelMgr {
      get { return s_bag.Value.LanguageModelMgrProvider.Value; }
    }

    /// <summary>
    /// Gets the single instance of the <see cref="ILMServiceProvider"/>.
    /// </summary>
    /// <value>The language model service provider.</value>
    public static ILMServiceProvider LMServiceProvider {
      get { return s_bag.Value.LMServiceProviderProvider.Value; }
    }

    /// <summary>
    /// Gets the single instance of the <see cref="IObjectManager"/>.
    /// </summary>
    /// <value>The object MGR.</value>
    public static IObjectManager ObjectMgr {
      get { return s_bag.Value.ObjectMgrProvider.Value; }
    }

    /// <summary>
    /// Gets the target settings manager.
    /// </summary>
    /// <value>The target settings MGR.</value>
    public static ITargetSettingsManager TargetSettingsMgr {
      get {
        return s_bag.Value.TargetSettingsMgrProvider.Value;
      }
    }

    /// <summary>
    /// Gets the option storage.
    /// </summary>
    /// <value>The option storage.</value>
    public static IOptionStorage OptionStorage
    {
      get {
        return s_bag.Value.OptionStorageProvider.Value;
      }
    }

    /// <summary>
    /// Gets the target settings provider.
    /// </summary>
    /// <value>The target settings provider.</value>
    public static ITargetSettingsProvider TargetSettingsProvider
    {
      get { return s_bag.Value.TargetSettingsProviderProvider.Value; }
    }

    public static IInputAssistantService CreateInputAssistantService() {
      return s_bag.Value.InputAssistantServiceProvider.Create();
    }

    public static IWatchVariablesInputAssistantCategory CreateWatchVariablesInputAssistantCategory() {
      return s_bag.Value.WatchVariablesInputAssistantCategoryProvider.Create();
    }

    /// <summary>
    /// Gets the language model utilities.
    /// </summary>
    /// <value>The language model utilities.</value>
    public static ILanguageModelUtilities LanguageModelUtilities
    {
      get { return s_bag.Value.LanguageModelUtilitiesProvider.Value; }
    }

    /// <summary>
    /// Gets the message store of IDE.
    /// </summary>
    /// <value>The message store.</value>
    public static IMessageStorage MessageStorage
    {
      get { return s_bag.Value.MessageStorageProvider.Value; }
    }

    /// <summary>
    /// Gets the breakpoint manager.
    /// </summary>
    /// <value>The breakpoint manager.</value>
    public static PELTELOR.ElreVia.Breakpoints.IBPManager7 BreakpointManager
    {
      get { return s_bag.Value.BreakpointManagerProvider.Value; }
    }

    /// <summary>
    /// Gets the client-specific message service.
    /// </summary>
    /// <value>The message service.</value>
    public static IMessageServiceWithKeys MessageService
    {
      get { return s_bag.Value.MessageServiceProvider.Value; }
    }

    public static IEnumerable<IAddressContextMenuExtensionProvider> AddressContextMenuExtensionProviders {
      get { return s_bag.Value.AddressContextMenuExtensionProviderProvider.Value; }
    }
  }
}
