// Stand-in for VSTO 3's ribbon (Microsoft.Office.Tools.Ribbon): OfficeRibbon with its tabs, groups and
// controls as plain objects. Office's part (showing them, a user pressing them) is played by a host or
// a test: PerformClick / PerformSelectionChanged / PerformTextChanged raise the events, PropertyChanged and the collections'
// CollectionChanged tell a host what to redraw. RibbonReadOnlyCollection finds the ribbons AddIn.Start made.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Tools;

namespace Microsoft.Office.Tools.Ribbon
{
  public class RibbonControlEventArgs : EventArgs
  {
    internal RibbonControlEventArgs(RibbonControl control) { Control = control; }
    public RibbonControl Control { get; private set; }
  }

  /// <summary>A ribbon class of the add-in (a designer fills Tabs in InitializeComponent).</summary>
  public class OfficeRibbon : Component
  {
    public string Name { get; set; }
    public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
  }

  /// <summary>Globals.Ribbons: the ribbons of the running add-in, by class.</summary>
  public class RibbonReadOnlyCollection
  {
    protected RibbonReadOnlyCollection() { }
    public T GetRibbon<T>() where T : OfficeRibbon { return AddIn.Current == null ? null : AddIn.Current.RibbonObjects.OfType<T>().FirstOrDefault(); }
  }

  public abstract class RibbonComponent : Component, INotifyPropertyChanged
  {
    string label, name;
    public event PropertyChangedEventHandler PropertyChanged;
    protected void Set<T>(ref T field, T value, string property)
    {
      if (Equals(field, value)) return;
      field = value;
      var h = PropertyChanged; if (h != null) h(this, new PropertyChangedEventArgs(property));
    }
    public string Label { get { return label; } set { Set(ref label, value, "Label"); } }
    public string Name { get { return name; } set { Set(ref name, value, "Name"); } }
    public object Tag { get; set; }
  }

  public abstract class RibbonControl : RibbonComponent
  {
    bool enabled = true, visible = true;
    public bool Enabled { get { return enabled; } set { Set(ref enabled, value, "Enabled"); } }
    public bool Visible { get { return visible; } set { Set(ref visible, value, "Visible"); } }
    internal RibbonControlEventArgs Args { get { return new RibbonControlEventArgs(this); } }
  }

  public class RibbonTab : RibbonControl
  {
    public ObservableCollection<RibbonGroup> Groups { get; } = new ObservableCollection<RibbonGroup>();
  }

  public class RibbonGroup : RibbonControl
  {
    public ObservableCollection<RibbonControl> Items { get; } = new ObservableCollection<RibbonControl>();
  }

  public class RibbonButton : RibbonControl
  {
    public event EventHandler<RibbonControlEventArgs> Click;
    /// <summary>Host hook: a user's click.</summary>
    public void PerformClick() { var h = Click; if (Enabled && h != null) h(this, Args); }
  }

  public class RibbonToggleButton : RibbonControl
  {
    bool isChecked;
    public bool Checked { get { return isChecked; } set { Set(ref isChecked, value, "Checked"); } }
    public event EventHandler<RibbonControlEventArgs> Click;
    /// <summary>Host hook: a user's click, which toggles Checked first.</summary>
    public void PerformClick() { if (!Enabled) return; Checked = !Checked; var h = Click; if (h != null) h(this, Args); }
  }

  public class RibbonCheckBox : RibbonControl
  {
    bool isChecked;
    public bool Checked { get { return isChecked; } set { Set(ref isChecked, value, "Checked"); } }
    public event EventHandler<RibbonControlEventArgs> Click;
    /// <summary>Host hook: a user's click, which toggles Checked first.</summary>
    public void PerformClick() { if (!Enabled) return; Checked = !Checked; var h = Click; if (h != null) h(this, Args); }
  }

  public class RibbonDropDownItem : RibbonComponent { }

  public class RibbonDropDown : RibbonControl
  {
    int selected;
    public ObservableCollection<RibbonDropDownItem> Items { get; } = new ObservableCollection<RibbonDropDownItem>();
    public int SelectedItemIndex { get { return selected; } set { Set(ref selected, value, "SelectedItemIndex"); } }
    public RibbonDropDownItem SelectedItem
    {
      get { return selected >= 0 && selected < Items.Count ? Items[selected] : null; }
      set { SelectedItemIndex = Items.IndexOf(value); }
    }
    public event EventHandler<RibbonControlEventArgs> SelectionChanged;
    /// <summary>Host hook: a user picks item index; SelectionChanged is raised.</summary>
    public void PerformSelectionChanged(int index)
    {
      if (!Enabled || index < 0 || index >= Items.Count) return;
      SelectedItemIndex = index;
      var h = SelectionChanged; if (h != null) h(this, Args);
    }
  }

  public class RibbonLabel : RibbonControl { }

  public class RibbonEditBox : RibbonControl
  {
    string text = "";
    public string Text { get { return text; } set { Set(ref text, value ?? "", "Text"); } }
    public event EventHandler<RibbonControlEventArgs> TextChanged;
    /// <summary>Host hook: a user types text and leaves the box (or presses Enter); TextChanged is raised.</summary>
    public void PerformTextChanged(string value)
    {
      if (!Enabled) return;
      Text = value;
      var h = TextChanged; if (h != null) h(this, Args);
    }
  }

  public class RibbonMenu : RibbonControl
  {
    public ObservableCollection<RibbonControl> Items { get; } = new ObservableCollection<RibbonControl>();
  }
}
