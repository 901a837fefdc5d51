/*
 * Caches one object of type T from an IObjectLocator, resolved lazily on first read of Instance,
 * either by type alone or by type and key. The constructor subscribes to the locator's change
 * callback, so a newly registered value with the same key and a compatible type replaces the
 * cached one. Dispose removes that subscription.
 */
using System;
using Sitecore.ContentSearch.Abstractions;

namespace MilaBex.Feature.Connector.Crawler
{
  internal class CachedLocatorInstance<T> : IDisposable
  {
    private readonly string key;
    private readonly IObjectLocator locator;
    private T instance;

    public CachedLocatorInstance(IObjectLocator locator)
      : this(locator, null)
    {
    }

    public CachedLocatorInstance(IObjectLocator locator, T instance)
      : this(locator, null, instance)
    {
    }

    public CachedLocatorInstance(IObjectLocator locator, string key)
    {
      if (locator == null)
        throw new ArgumentNullException(nameof (locator));
      this.locator = locator;
      this.key = key;
      this.locator.RegisterCallback(this.UpdateValueCallback);
    }

    public CachedLocatorInstance(IObjectLocator locator, string key, T instance)
      : this(locator, key)
    {
      this.instance = instance;
    }

    public T Instance
    {
      get
      {
        if (this.instance == null)
          this.instance = this.key == null ? this.locator.GetInstance<T>() : this.locator.GetInstance<T>(this.key);
        return this.instance;
      }
    }

    public void Dispose() => this.locator.UnRegisterCallback(this.UpdateValueCallback);

    /// <summary>
    /// A null key matches only callbacks that also carry a null key, and a value of another type is
    /// ignored.
    /// </summary>
    private void UpdateValueCallback(string key, object instance)
    {
      if (!(instance is T) || this.key != key)
        return;
      this.instance = (T) instance;
    }
  }
}
