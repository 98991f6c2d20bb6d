// Stand-in for the VSTO 3 add-in runtime (Microsoft.Office.Tools, Microsoft.VisualStudio.Tools.*):
// the AddIn base class with the lifecycle Excel runs (a host calls Start and Stop), custom task
// panes, smart tags, and the namespaces the add-in only imports (Microsoft.Office.Core,
// Microsoft.Office.Tools.Excel(.Extensions)).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class StartupObjectAttribute : Attribute
  {
    public StartupObjectAttribute(int index) { }
  }

  /// <summary>Gives the add-in the host's objects (Excel's Application) by type and cookie.</summary>
  public interface IHostItemProvider { object GetHostObject(Type primaryType, string primaryCookie); }

  /// <summary>The document data cache; add-ins have none, so AddIn.DataHost is null.</summary>
  public interface ICachedDataProvider
  {
    bool IsCacheInitialized { get; }
    void FillCachedData(object host);
    bool IsCached(object host, string member);
    bool NeedsFill(object host, string member);
    void StartCaching(object host, string member);
    void StopCaching(object host, string member);
  }
}

namespace Microsoft.VisualStudio.Tools.Office
{
  public interface IOfficeEntryPoint { }
}

namespace Microsoft.Office.Core
{
  public enum MsoTriState { msoFalse = 0, msoTrue = -1 }
}

namespace Microsoft.Office.Tools.Excel.Extensions
{
  public static class WorkbookExtensions { }
}

namespace Microsoft.Office.Tools
{
  /// <summary>
  /// VSTO 3's add-in base. Excel's part is played by a host: Start(application) runs Initialize,
  /// InitializeDataBindings, creates the add-in's ribbons (each OfficeRibbon class in its assembly),
  /// then FinishInitialization (which raises Startup); Stop() runs OnShutdown
  /// (which raises Shutdown).
  /// </summary>
  public class AddIn
  {
    internal static AddIn Current;
    readonly Host host = new Host();
    readonly List<OfficeRibbon> ribbons = new List<OfficeRibbon>();
    internal readonly List<CustomTaskPaneCollection> PaneCollections = new List<CustomTaskPaneCollection>();

    protected AddIn(string primaryCookie, string identifier) { }

    /// <summary>Gives the host's objects (Excel's Application) to the add-in.</summary>
    sealed class Host : IHostItemProvider, IServiceProvider
    {
      internal object Application;
      public object GetHostObject(Type primaryType, string primaryCookie)
      {
        if (Application != null && primaryType.IsInstanceOfType(Application)) return Application;
        throw new ArgumentException("No host item " + primaryType + " '" + primaryCookie + "'");
      }
      public object GetService(Type serviceType) { return serviceType.IsInstanceOfType(Application) ? Application : null; }
    }

    protected IHostItemProvider ItemProvider { get { return host; } }
    protected IServiceProvider HostContext { get { return host; } }
    protected ICachedDataProvider DataHost { get { return null; } }
    protected T GetHostItem<T>(Type primaryType, string primaryCookie) { return (T)ItemProvider.GetHostObject(primaryType, primaryCookie); }

    protected virtual void Initialize() { }
    protected virtual void InitializeDataBindings() { }
    protected virtual void FinishInitialization() { }
    protected virtual void OnStartup() { var h = Startup; if (h != null) h(this, EventArgs.Empty); }
    protected virtual void OnShutdown() { var h = Shutdown; if (h != null) h(this, EventArgs.Empty); }
    public event EventHandler Startup;
    public event EventHandler Shutdown;
    public void BeginInit() { }
    public void EndInit() { }

    /// <summary>Host hook: loads the add-in into the host's Excel application, in Excel's order.</summary>
    public void Start(object application)
    {
      host.Application = application;
      Current = this;
      Initialize();
      InitializeDataBindings();
      Type[] types;
      try { types = GetType().Assembly.GetTypes(); }
      catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
      foreach (var type in types.Where(t => typeof(OfficeRibbon).IsAssignableFrom(t) && !t.IsAbstract))
      {
        var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        if (ctor != null) ribbons.Add((OfficeRibbon)ctor.Invoke(null));
      }
      FinishInitialization();
    }

    /// <summary>Host hook: unloads the add-in (raises Shutdown).</summary>
    public void Stop() { OnShutdown(); }

    /// <summary>Host hook: the ribbons Start created, to show their tabs and press their controls.</summary>
    public ReadOnlyCollection<OfficeRibbon> RibbonObjects { get { return ribbons.AsReadOnly(); } }

    /// <summary>Host hook: the add-in's task panes (of the collections made with this add-in as container).</summary>
    public IEnumerable<CustomTaskPane> TaskPanes { get { return PaneCollections.SelectMany(c => c).ToList(); } }
  }

  /// <summary>The add-in's task panes; a host shows the visible ones beside the sheet (AddIn.TaskPanes).</summary>
  public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
  {
    readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();
    public CustomTaskPaneCollection(IHostItemProvider hostItemProvider, IServiceProvider runtimeCallback, string primaryCookie, object container, string identifier)
    {
      var addIn = container as AddIn;
      if (addIn != null) addIn.PaneCollections.Add(this);
    }
    public CustomTaskPane Add(UserControl control, string title) { var p = new CustomTaskPane(control, title); panes.Add(p); return p; }
    public void BeginInit() { }
    public void EndInit() { }
    public void Dispose() { foreach (var p in panes) p.Dispose(); panes.Clear(); }
    public IEnumerator<CustomTaskPane> GetEnumerator() { return panes.ToList().GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  /// <summary>A task pane: a user control with a title, shown while Visible (hidden at first).</summary>
  public class CustomTaskPane : IDisposable
  {
    bool visible;
    internal CustomTaskPane(UserControl control, string title) { Control = control; Title = title; }
    public UserControl Control { get; private set; }
    public string Title { get; private set; }
    public bool Visible
    {
      get { return visible; }
      set { if (visible == value) return; visible = value; var h = VisibleChanged; if (h != null) h(this, EventArgs.Empty); }
    }
    public event EventHandler VisibleChanged;
    public void Dispose() { Control.Dispose(); }
  }

  public class SmartTagCollection : IDisposable
  {
    public SmartTagCollection(IHostItemProvider hostItemProvider, IServiceProvider runtimeCallback, string primaryCookie, object container, string identifier) { }
    public void BeginInit() { }
    public void EndInit() { }
    public void Dispose() { }
  }
}
