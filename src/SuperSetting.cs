/*
 * Lets objects in a list be edited as ordinary settings. Each PropertyToSettingDescriptor maps one
 * bool or int property of one object to a child Setting. SuperSetting gathers those descriptors,
 * keeps the children in its own group box and expander, and writes edited values back to the
 * objects. The children are marked DoNotApply, so values reach the objects only through
 * SuperSetting.ApplySetting. The SuperSetting itself is hidden, and its modified and removal state
 * are derived from the children.
 */
namespace DentalConfigControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

public class SuperSetting<T> : Setting
{
    /// <summary>
    /// Entries are added only after CreateSetting succeeds, so every entry read by the overrides
    /// below has a non-null CreatedSetting.
    /// </summary>
    private List<PropertyToSettingDescriptor<T>> PropertyDescriptors = [];

    public SuperSetting(string ApplicationSettingName, IList<T> CurrentValue) : base(ApplicationSettingName)
    {
        this.Visible = false;
        if (CurrentValue == null)
        {
            throw new ArgumentException("CurrentValue may not be null");
        }

        this.CurrentValue = CurrentValue;

    }

    public override bool WasModifiedByUser
    {
        // True when any child was edited or marked for removal; the setter ignores assignments
        // because this state is derived.
        get => this.PropertyDescriptors.Any(x => x.CreatedSetting.WasModifiedByUser || x.CreatedSetting.MarkForRemovalFromUserSettings);
        set { }
    }

    public override bool MarkForRemovalFromUserSettings
    {
        // True when at least one descriptor resolves a non-null value and each descriptor is
        // either marked for removal or resolves null. For example, values null and 3 with the
        // second marked gives true, both null gives false, and a single unmarked 3 gives false.
        get => !this.PropertyDescriptors.All(x => x.ResolveValueToApply(x.CreatedSetting, x.OriginalValue) == null) && this.PropertyDescriptors.All(x => x.CreatedSetting.MarkForRemovalFromUserSettings || x.ResolveValueToApply(x.CreatedSetting, x.OriginalValue) == null);
        set { }
    }

    public override object CurrentValue
    {
        get => base.CurrentValue;
        set
        {
            if (value is not IList<T> && value != null)
            {
                throw new ArgumentException("In SuperSettings, CurrentValue may only be an IList<T>!");
            }

            base.CurrentValue = value;
        }
    }

    public override string GroupBoxName
    {
        get => base.GroupBoxName;
        set
        {
            base.GroupBoxName = value;

            // Propagates to children already created; AddSettings copies the current name to
            // children created later.
            foreach (PropertyToSettingDescriptor<T> p in this.PropertyDescriptors)
            {
                if (p.CreatedSetting != null)
                {
                    p.CreatedSetting.GroupBoxName = value;
                }
            }
        }
    }

    public override string ExpanderName
    {
        get => base.ExpanderName;
        set
        {
            base.ExpanderName = value;

            foreach (PropertyToSettingDescriptor<T> p in this.PropertyDescriptors)
            {
                if (p.CreatedSetting != null)
                {
                    p.CreatedSetting.ExpanderName = value;
                }
            }
        }
    }

    public override void ApplySetting(out bool needRestart)
    {
        // Descriptors write their property values before the base setting applies.
        this.PropertyDescriptors.ForEach(x => x.ApplySetting());
        base.ApplySetting(out needRestart);
    }

    public List<Setting> AddSettingsFromDescriptors(List<Setting> Settings, IEnumerable<PropertyToSettingDescriptor<T>> PropertyDescriptors, Func<T, object> GroupBy = null, Func<T, PropertyInfo, bool> Filter = null, bool UseSeperator = false, Func<T, string> ResolveSeperatorCaption = null)
    {
        // Settings is appended to in place, and the returned range holds only this call's
        // additions; for example, 3 existing plus 4 new gives GetRange(3, 4).
        int indexOfFirstLocalAddedSetting = Settings.Count;

        if (GroupBy != null)
        {
            // Each group's separator caption comes from its first descriptor's object, or is empty
            // when no caption resolver is given.
            IEnumerable<IGrouping<object, PropertyToSettingDescriptor<T>>> Groups = PropertyDescriptors.GroupBy(x => GroupBy(x.UnderlyingObject));
            foreach (IGrouping<object, PropertyToSettingDescriptor<T>> g in Groups)
            {
                this.AddSettings(Settings, g, UseSeperator, Filter, ResolveSeperatorCaption != null ? ResolveSeperatorCaption(g.First().UnderlyingObject) : string.Empty);
            }
        }
        else
        {
            this.AddSettings(Settings, PropertyDescriptors, UseSeperator, Filter, null);
        }

        return Settings.GetRange(indexOfFirstLocalAddedSetting, Settings.Count - indexOfFirstLocalAddedSetting);
    }

    private List<Setting> AddSettings(List<Setting> Settings, IEnumerable<PropertyToSettingDescriptor<T>> PropertyDescriptors, bool AddSeperators, Func<T, PropertyInfo, bool> Filter, string ResolveSeperatorCaption)
    {
        int indexOfFirstLocalAddedSetting = Settings.Count;

        foreach (PropertyToSettingDescriptor<T> g in PropertyDescriptors)
        {
            if (Filter == null || Filter(g.UnderlyingObject, g.Property))
            {
                Setting s = g.CreateSetting();
                if (AddSeperators && ResolveSeperatorCaption != null)
                {
                    s.SpecialSettingHeader = ResolveSeperatorCaption;
                    // Clearing the flag puts the header only on the first accepted setting of this
                    // call, which is the top of the group.
                    AddSeperators = false;
                }

                s.ExpanderName = this.ExpanderName;
                s.GroupBoxName = this.GroupBoxName;
                this.PropertyDescriptors.Add(g);
                Settings.Add(s);
            }
        }

        return Settings.GetRange(indexOfFirstLocalAddedSetting, Settings.Count - indexOfFirstLocalAddedSetting);
    }
}

/// <summary>
/// Binds one property of one object to a generated Setting, with delegates for its display name,
/// displayed value, value to write back and enabled state.
/// </summary>
public class PropertyToSettingDescriptor<T>
{
    /// <summary>
    /// Required for int properties: each entry becomes a choice whose value is the int key. It must
    /// be set before CreateSetting.
    /// </summary>
    public List<KeyValuePair<int, string>> IndexSelectionNames;
    public string ToolTip;
    public T UnderlyingObject { get; private set; }
    public PropertyInfo Property { get; private set; }

    public Func<T, string> ResolveDisplayName { get; private set; }

    public Func<T, object> ResolveValueToDisplay { get; private set; }

    public Func<Setting, object, object> ResolveValueToApply { get; private set; }

    public Func<T, bool> ResolveIsEnabled { get; private set; }

    public bool ShouldBeDisplayed { get; set; }

    public Setting CreatedSetting { get; private set; }

    public object OriginalValue { get; private set; }

    public PropertyToSettingDescriptor(T UnderlyingObject, PropertyInfo Property, Func<T, string> ResolveDisplayName, Func<T, object> ResolveValueToDisplay, Func<Setting, object, object> ResolveValueToApply, Func<T, bool> ResolveIsEnabled, bool ShouldBeDisplayed)
    {
        this.UnderlyingObject = UnderlyingObject;
        this.Property = Property;
        this.ResolveDisplayName = ResolveDisplayName;
        this.ResolveValueToDisplay = ResolveValueToDisplay;
        this.ResolveValueToApply = ResolveValueToApply;
        this.ResolveIsEnabled = ResolveIsEnabled;
        this.ShouldBeDisplayed = ShouldBeDisplayed;
        // Captured once here and passed to ResolveValueToApply, so the resolver can compare
        // against the value before any edit.
        this.OriginalValue = Property.GetValue(UnderlyingObject);
    }

    public Setting CreateSetting()
    {
        if (Property.PropertyType == typeof(bool) || Property.PropertyType == typeof(bool?))
        {
            // ResolveValueToDisplay must return a boxed int or null here, because the (int?) cast
            // throws for any other boxed type, including bool.
            this.CreatedSetting = Setting.FromBoolean(
                ResolveDisplayName(UnderlyingObject),
                true,
                false,
                (int?)ResolveValueToDisplay(UnderlyingObject));
        }
        else if (Property.PropertyType == typeof(int) || Property.PropertyType == typeof(int?))
        {
            if (this.IndexSelectionNames == null || this.IndexSelectionNames.Count == 0)
            {
                throw new ArgumentException("IndexSelectionNames must be defined for int");
            }

            List<KeyValuePair<string, object>> Items = [];
            foreach (KeyValuePair<int, string> kv in this.IndexSelectionNames)
            {
                Items.Add(new KeyValuePair<string, object>(kv.Value, kv.Key));
            }

            this.CreatedSetting = Setting.FromKeyValueList(
                ResolveDisplayName(UnderlyingObject),
                Items,
                ResolveValueToDisplay(UnderlyingObject));
        }
        else
        {
            throw new NotImplementedException("Currently you may only create Supersettings from boolean values or int values with a IndexSelectionNames");
        }

        if (!string.IsNullOrWhiteSpace(this.ToolTip))
        {
            this.CreatedSetting.ToolTipContent = this.ToolTip;
        }

        // The child must not apply itself; SuperSetting.ApplySetting writes its value through this
        // descriptor instead.
        this.CreatedSetting.DoNotApply = true;
        this.CreatedSetting.DisplayName = ResolveDisplayName(UnderlyingObject);
        this.CreatedSetting.IsEnabled = ResolveIsEnabled(UnderlyingObject);
        this.CreatedSetting.Visible = this.ShouldBeDisplayed;

        return this.CreatedSetting;
    }

    public void ApplySetting()
    {
        object CurrVal = Property.GetValue(UnderlyingObject);
        // The resolver receives the child's state and the original value; object.Equals below
        // handles null on either side.
        object NewVal = ResolveValueToApply(CreatedSetting, OriginalValue);

        if (!Equals(CurrVal, NewVal))
        {
            // Writes the value and raises OnApplySetting only when it changes; for example,
            // current true and resolved true does nothing.
            Property.SetValue(UnderlyingObject, NewVal);

            if (this.OnApplySetting != null)
            {
                this.OnApplySetting(this, NewVal);
            }
        }
    }

    public event EventHandler<object> OnApplySetting;
}
