// Stand-in for Microsoft.Web.Administration, the IIS configuration API, which exists only on a
// Windows machine with IIS. It keeps the sites and application pools it is given in memory for the
// life of the process: each ServerManager works on its own copy of the lists, and CommitChanges
// makes that copy the one the next ServerManager sees, as IIS does with its configuration file.
// Only the members the setup wizard calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting, Started, Stopping, Stopped, Unknown }

    public enum ManagedPipelineMode { Integrated, Classic }

    public sealed class ServerManager : IDisposable
    {
        static readonly object _Lock = new object();
        static List<Site> _CommittedSites = new List<Site>();
        static List<ApplicationPool> _CommittedPools = new List<ApplicationPool>();

        public SiteCollection Sites { get; private set; }
        public ApplicationPoolCollection ApplicationPools { get; private set; }

        public ServerManager()
        {
            lock (_Lock)
            {
                // Only the lists are copied; the Site and ApplicationPool objects in them are
                // shared. A property set on one, such as ServerAutoStart or a pool's runtime
                // version, is seen by every other ServerManager at once, even without
                // CommitChanges, unlike IIS.
                Sites = new SiteCollection(_CommittedSites);
                ApplicationPools = new ApplicationPoolCollection(_CommittedPools);
            }
        }

        public void CommitChanges()
        {
            lock (_Lock)
            {
                _CommittedSites = Sites.ToList();
                _CommittedPools = ApplicationPools.ToList();
            }
        }

        /// <summary>
        /// This releases nothing here, while the real ServerManager frees its configuration
        /// handles.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        readonly List<Site> _Sites;

        internal SiteCollection(IEnumerable<Site> sites) { _Sites = new List<Site>(sites); }

        public static char[] InvalidSiteNameCharacters()
        {
            return new char[] { '\\', '/', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>', '*' };
        }

        public Site this[string name]
        {
            get { return _Sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            if (this[name] != null)
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry of type 'site' with unique key attribute 'name' set to '{0}'", name));
            Site site = new Site(name, bindingProtocol, bindingInformation, physicalPath);
            _Sites.Add(site);
            return site;
        }

        public void Remove(Site element) { _Sites.Remove(element); }

        public IEnumerator<Site> GetEnumerator() { return _Sites.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Site
    {
        internal Site(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            Name = name;
            BindingProtocol = bindingProtocol;
            BindingInformation = bindingInformation;
            PhysicalPath = physicalPath;
            // A new site has its root application, which runs in the default pool until told otherwise.
            Applications = new ApplicationCollection();
            Applications.Items.Add(new Application { ApplicationPoolName = "DefaultAppPool" });
            State = ObjectState.Started;
        }

        public string Name { get; private set; }
        public string BindingProtocol { get; private set; }
        public string BindingInformation { get; private set; }
        public string PhysicalPath { get; private set; }
        public ApplicationCollection Applications { get; private set; }
        public bool ServerAutoStart { get; set; }
        public ObjectState State { get; private set; }

        /// <summary>
        /// Start and Stop only set State here. Unlike IIS, they never fail and run no worker
        /// process.
        /// </summary>
        public ObjectState Start() { return State = ObjectState.Started; }
        public ObjectState Stop() { return State = ObjectState.Stopped; }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        internal readonly List<Application> Items = new List<Application>();
        public IEnumerator<Application> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Application
    {
        public string ApplicationPoolName { get; set; }
    }

    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        readonly List<ApplicationPool> _Pools;

        internal ApplicationPoolCollection(IEnumerable<ApplicationPool> pools) { _Pools = new List<ApplicationPool>(pools); }

        public ApplicationPool this[string name]
        {
            get { return _Pools.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public ApplicationPool Add(string name)
        {
            if (this[name] != null)
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry of type 'add' with unique key attribute 'name' set to '{0}'", name));
            ApplicationPool pool = new ApplicationPool(name);
            _Pools.Add(pool);
            return pool;
        }

        public void Remove(ApplicationPool element) { _Pools.Remove(element); }

        public IEnumerator<ApplicationPool> GetEnumerator() { return _Pools.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool(string name)
        {
            Name = name;
            State = ObjectState.Started;
        }

        public string Name { get; private set; }
        public string ManagedRuntimeVersion { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public ObjectState State { get; private set; }

        public ObjectState Start() { return State = ObjectState.Started; }
        public ObjectState Stop() { return State = ObjectState.Stopped; }
    }
}
