using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.DeviceIdentification;

namespace PELTELOR.ElreVia.MemoryTools
{
  internal class DependencyBag : IDependencyInjectable
  {

    public DependencyBag() {
      ComponentModel.Singleton.InjectDependencies(this, this.GetType());
    }

    public void InjectionComplete() {
    }

    /// <summary>
    /// Gets or sets the engine provider.
    /// </summary>
    /// <value>The engine provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IEngine> EngineProvider { get; private set; }

    /// <summary>
    /// Gets or sets the online manager provider.
    /// </summary>
    /// <value>The online manager provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IOnlineManager> OnlineMgrProvider { get; private set; }

    /// <summary>
    /// Gets or sets the language model manager provider.
    /// </summary>
    /// <value>The language model manager provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILanguageModelManager29> LanguageModelMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILMServiceProvider> LMServiceProviderProvider { get; private set; }

    /// <summary>
    /// Gets or sets the object manager provider.
    /// </summary>
    /// <value>The object manager provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IObjectManager> ObjectMgrProvider { get; private set; }

    /// <summary>
    /// Gets or sets the target settings manager provider.
    /// </summary>
    /// <value>The target settings manager provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

    /// <summary>
    /// Gets or sets the provider of the target settings provider.
    /// </summary>
    /// <value>The provider of the target settings provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider {
      get;
      private set;
    }

    [InjectSpecificInstance("{d2f02edb-8505-46aa-a9fa-c12b12910f74}")]
    public ISingleInstanceProvider<IInputAssistantService> InputAssistantServiceProvider {
      get;
      private set;
    }

    [InjectSpecificInstance("{5e0439ce-2cca-4606-abdd-05a9527695a2}")]
    public ISingleInstanceProvider<IWatchVariablesInputAssistantCategory> WatchVariablesInputAssistantCategoryProvider {
      get;
      private set;
    }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILanguageModelUtilities> LanguageModelUtilitiesProvider { get; private set; }

    /// <summary>
    /// Gets or sets the message storage of IDE.
    /// </summary>
    /// <value>The message storage.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

    /// <summary>
    /// Gets or sets the breakpoint manager provider.
    /// </summary>
    /// <value>The breakpoint manager provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<PELTELOR.ElreVia.Breakpoints.IBPManager7> BreakpointManagerProvider { get; private set; }

    /// <summary>
    /// Gets or sets the AP or client-specific message service provider.
    /// </summary>
    /// <value>The message service provider.</value>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

    [InjectMultipleInstances(Optional = true, Shared = true)]
    public ISharedMultipleInstancesProvider<IAddressContextMenuExtensionProvider> AddressContextMenuExtensionProviderProvider { get; private set; }
  }
}
