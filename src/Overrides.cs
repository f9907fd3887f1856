/*
 * Picks which XML-loaded overrides apply at a given time and locale, and merges the shop payloads
 * that match into a copy of a base shop config. GetOverrides runs each override through a time
 * condition and then a locale condition, and keeps it only when both pass. Each kept payload is
 * paired with the time range the time condition built for that override. ShopOverrideFull.Load
 * sets up the serializer so that the item list accepts every registered item type and the payload
 * element is read as ShopConfig. Override then applies the kept payloads in list order, orders the
 * groups and links group item references to items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class LocaledTimedOverride<TPayload> {
 [XmlArrayItem("override"), XmlArray("overrides")]
 public List<Override<TPayload>> overrides;

 public List<LocaledTimedPayload> GetOverrides(DateTime time, string locale) {
  List<LocaledTimedPayload> result = new List<LocaledTimedPayload>();

  List<OverrideCondition> conditions = new List<OverrideCondition>();

  // Kept in its own variable because its OverrideRange is read after the checks. The time
  // condition is first in the list, so that range always belongs to the override being checked.
  TimedOverrideCondition time_cond = new TimedOverrideCondition(time);
  conditions.Add(time_cond);
  conditions.Add(new LocaledOverrideCondition(locale));

  if (conditions.Count > 0) {
   foreach (Override<TPayload> over in overrides) {
    bool check = conditions[0].CheckCondition(over);
    for (int i = 1; i < conditions.Count; i++) {
     check &= conditions[i].CheckCondition(over);
    }

    if (check)
     result.Add(new LocaledTimedPayload(over.payload, time_cond.OverrideRange));
   }
  }

  return result;
 }

 /// <summary>
 /// One override entry. Empty locales or timings lists place no limit on that dimension.
 /// </summary>
 public class Override<TOverPayload> {
  [XmlArrayItem("locale"), XmlArray("locales")]
  public List<Locale> locales;
  [XmlArray("timings"), XmlArrayItem("timing")]
  public List<Timing> timings;
  public TOverPayload payload;
 }

 public struct LocaledTimedPayload {
  public TPayload payload;
  public TimeRange timeRange;

  public LocaledTimedPayload(TPayload payload, TimeRange timeRange) {
   this.payload = payload;
   this.timeRange = timeRange;
  }
 }

 public abstract class OverrideCondition {
  public abstract bool CheckCondition(Override<TPayload> over);
 }

 public class TimedOverrideCondition : OverrideCondition {
  private DateTime _time;
  private TimeRange _overrideRange;
  public TimedOverrideCondition(DateTime time) {
   _time = time;
  }
  public TimeRange OverrideRange {
   get { return _overrideRange; }
  }
  public override bool CheckCondition(Override<TPayload> over) {
   List<TimeRange> ranges = new List<TimeRange>();

   // GetCloseRange may return null for a timing. Those are dropped.
   foreach (Timing timing in over.timings) {
    TimeRange range = timing.GetCloseRange(_time);
    if (range != null)
     ranges.Add(range);
   }

   // Sorted by start so that each range is tested against the merged range only after every
   // earlier-starting range has been folded in. This lets a chain of touching ranges grow step by
   // step.
   ranges.Sort((x, y) => {
    if (x.start < y.start) {
     return -1;
    }
    else if (x.start > y.start) {
     return 1;
    }
    else {
     return 0;
    }
   });

   // The merge starts as a zero-length range at the requested time. Only ranges that Intersects
   // reports as touching it are merged.
   _overrideRange = new TimeRange(_time, TimeSpan.Zero);

   foreach (TimeRange range in ranges) {
    if (range.Intersects(_overrideRange))
     _overrideRange.Expand(range);
   }

   // An override with no timings always passes. Otherwise at least one range must have been merged
   // in to give a positive span.
   return over.timings.Count == 0 || _overrideRange.span > TimeSpan.Zero;
  }
 }

 public class LocaledOverrideCondition : OverrideCondition {
  private string _locale;

  public LocaledOverrideCondition(string locale) {
   _locale = locale;
  }

  public override bool CheckCondition(Override<TPayload> over) {
   // An empty locales list matches every locale. Otherwise the name must equal this locale
   // exactly; string == compares ordinally and is case-sensitive.
   bool result = over.locales.Count == 0;

   foreach (Locale locale in over.locales) {
    if (locale.locale == _locale) {
     result = true;
     break;
    }
   }

   return result;
  }
 }
}

[XmlRoot("ShopOverride")]
public class ShopOverrideFull : LocaledTimedOverride<ShopConfig> {
 public static ShopOverrideFull Load(System.IO.Stream stream) {
  // Overrides tell the serializer which concrete item subclasses may appear in ShopConfig.items,
  // and that the payload element is named ShopConfig.
  XmlAttributeOverrides overrides = new XmlAttributeOverrides();

  XmlAttributes attributes = new XmlAttributes();

  foreach (Type type in ShopConfig.shopConfigItemTypes) {
   attributes.XmlArrayItems.Add(new XmlArrayItemAttribute(type));
  }

  overrides.Add(typeof(ShopConfig), "items", attributes);

  attributes = new XmlAttributes();

  attributes.XmlElements.Add(new XmlElementAttribute("ShopConfig"));

  overrides.Add(typeof(Override<ShopConfig>), "payload", attributes);

  XmlSerializer serializer = new XmlSerializer(typeof(ShopOverrideFull), overrides);

  return (ShopOverrideFull)serializer.Deserialize(stream);
 }

 public ShopConfig Override(ShopOverrideFull overs, ShopConfig baseShopConfig) {
  // Works on a clone, so the base config passed in is left unchanged.
  ShopConfig config = baseShopConfig.Clone();

  DateTime local_time = DateTime.UtcNow.ToLocalTime();

  foreach (LocaledTimedPayload locPayload in overs.GetOverrides(local_time, Singleton.settings.MainLocale)) {
   if (locPayload.payload != null) {
    // The end time handed to overridden items is the range start plus its span.
    ApplyOverride(config, locPayload.payload, locPayload.timeRange.start + locPayload.timeRange.span);
   }
  }

  // Ordering and reference linking run after all payloads are merged, so groups and items added by
  // overrides are included.
  config.SetDefaultGroupOrder();
  SortGroups(config);
  ReferenceGroupItems(config);

  return config;
 }

 /// <summary>
 /// Items and groups are matched by id. A match is changed in place and also gets the override end
 /// time; a missing one is added as a clone, leaving the source payload untouched. Each payload
 /// works on the result of the ones before it.
 /// </summary>
 private void ApplyOverride(ShopConfig destConfig, ShopConfig sourceConfig, DateTime overrideEnd) {
  if (sourceConfig != null) {
   foreach (ShopConfigItem item in sourceConfig.items) {
    ShopConfigItem dest_item = destConfig.FindItemById(item.id);
    if (dest_item != null) {
     item.Override(dest_item);
     dest_item.overrideEnd = overrideEnd;
    }
    else {
     destConfig.items.Add(item.Clone());
    }
   }

   foreach (ShopConfigGroup group in sourceConfig.groups) {
    ShopConfigGroup dest_group = destConfig.FindGroup(group.id);
    if (dest_group != null) {
     group.Supplement(dest_group);
    }
    else {
     destConfig.groups.Add(group.CloneUnbound());
    }
   }
  }
 }

 private static void SortGroups(ShopConfig config) {
  // Ascending by group order. Groups with equal order are not put in any guaranteed sequence.
  config.groups.Sort((a, b) => {
   if (a.order < b.order)
    return -1; else if (a.order > b.order)
    return 1;
   else
    return 0;
  });

  foreach (ShopConfigGroup group in config.groups) {
   group.Sort();
  }
 }

 private static void ReferenceGroupItems(ShopConfig config) {
  foreach (ShopConfigGroup group in config.groups) {
   if (group.rawItemRefs != null) {
    // Each reference gets its item by itemId and a back-link to its group. When no item has that
    // id, Find returns null and item becomes null.
    foreach (ShopConfigGroup.Reference refer in group.rawItemRefs) {
     ShopConfigItem referedItem = config.items.Find((x) => x.id.Equals(refer.itemId));
     refer.item = referedItem;
     refer.group = group;
    }
   }
  }
 }
}
