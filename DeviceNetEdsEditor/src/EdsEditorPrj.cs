/*
 * Gathers one vendor's rack, module and linear device descriptions from a Pool and hands out one
 * cached wrapper object per pooled entry, so that edit flags and loaded EDS data stay with the
 * same object across calls. The constructor fills the module and linear tables, while racks are
 * wrapped on demand as GetRacks or FindRack ask the pool for them. Items made by the Create
 * methods sit in the "new" lists until Save writes every flagged item back through the pool and
 * moves them into the pooled state. Delete either drops an unsaved item or removes its entry from
 * the pool.
 */
using System;
using System.Collections;

using DeviceNetEdsEditor.Collections;

using Eds.DeviceNet;

namespace DeviceNetEdsEditor
{
    public class EdsEditorPrj
    {
        public EdsEditorPrj(Pool pool, UInt16 vendorID)
        {
            this.pool = pool;
            this.vendorID = vendorID;

            // Modules come from two sources: those filed under the vendor itself and those filed
            // under each of the vendor's racks, which may carry another vendor code. The Contains
            // check keeps the first wrapper for an entry found by both routes.
            foreach (Pool.EdsInfo eds in pool.GetModules(vendorID))
                if (moduleTable.Contains(eds) == false)
                    moduleTable[eds] = new Module(eds);

            foreach (Pool.EdsInfo eds in pool.GetRacks(vendorID))
                foreach (Pool.EdsInfo eds2 in pool.GetModules(eds.Key))
                    if (moduleTable.Contains(eds2) == false)
                        moduleTable[eds2] = new Module(eds2);

            foreach (Pool.EdsInfo eds in pool.GetLinear(vendorID))
                linearTable[eds] = new Linear(eds);
        }

        /// <summary>
        /// Reads only the flags that callers set; nothing in this class compares EDS contents.
        /// Modules from the rack loop whose vendor code differs from vendorID are not reached,
        /// because GetAllModules filters them out.
        /// </summary>
        public bool Modified
        {
            get
            {
                foreach (Rack rack in racksTable.Values)
                    if (rack.Modified)
                        return true;

                foreach (Rack rack in newRacks)
                    if (rack.Modified)
                        return true;

                foreach (Module module in GetAllModules())
                    if (module.Modified)
                        return true;

                foreach (Module module in newModules)
                    if (module.Modified)
                        return true;

                foreach (Linear linear in linearTable.Values)
                    if (linear.Modified)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Each item is written at most once. A new module or linear item also sits in its table,
        /// but after the first loop clears its flag the later loop skips it. Unflagged items are
        /// not written.
        /// </summary>
        public void Save()
        {
            foreach (Rack rack in racksTable.Values)
                if (rack.Modified)
                {
                    pool.Save(rack.EdsInfo);
                    rack.Modified = false;
                }

            foreach (Module module in GetAllModules())
                if (module.Modified)
                {
                    pool.Save(module.EdsInfo);
                    module.Modified = false;
                }

            foreach (Rack rack in newRacks)
                if (rack.Modified)
                {
                    pool.Save(rack.EdsInfo);
                    rack.Modified = false;
                }

            foreach (Module module in newModules)
                if (module.Modified)
                {
                    pool.Save(module.EdsInfo);
                    module.Modified = false;
                }

            foreach (Linear linear in linearTable.Values)
                if (linear.Modified)
                {
                    pool.SaveLinear(linear.EdsInfo);
                    linear.Modified = false;
                }

            // Once saved, new items count as pooled entries. A later Delete then removes them from
            // the pool instead of only dropping them from these lists. The saved racks join the
            // rack cache, so later lookups hand out the same objects and their flags.
            foreach (Rack rack in newRacks)
                racksTable[rack.EdsInfo] = rack;
            newRacks.Clear();
            newModules.Clear();
            newLinear.Clear();
        }

        public UInt16 VendorID
        {
            get
            {
                return vendorID;
            }
        }

        /// <summary>
        /// Repeats the constructor's scan so entries added to the pool later get wrappers. Existing
        /// wrappers, and their flags, are kept.
        /// </summary>
        public void UpdateImported()
        {
            foreach (Pool.EdsInfo eds in pool.GetModules(vendorID))
                if (moduleTable.Contains(eds) == false)
                    moduleTable[eds] = new Module(eds);

            foreach (Pool.EdsInfo eds in pool.GetRacks(vendorID))
                foreach (Pool.EdsInfo eds2 in pool.GetModules(eds.Key))
                    if (moduleTable.Contains(eds2) == false)
                        moduleTable[eds2] = new Module(eds2);

            foreach (Pool.EdsInfo eds in pool.GetLinear(vendorID))
                if (linearTable.Contains(eds) == false)
                    linearTable[eds] = new Linear(eds);
        }

        /// <summary>
        /// Pooled racks come first, then unsaved ones. For example, 2 racks in the pool plus 1
        /// created gives an array of 3, and the created rack is at index 2.
        /// </summary>
        public Rack[] GetRacks()
        {
            Rack[] racks = EdsInfoToRacks(pool.GetRacks(vendorID));

            Rack[] res = new Rack[racks.Length + newRacks.Count];

            int index = 0;
            foreach (Rack rack in racks)
                res[index++] = rack;

            foreach (Rack rack in newRacks)
                res[index++] = rack;

            return res;
        }

        /// <summary>
        /// Each call asks the pool again but returns the cached wrapper. The result is null when
        /// neither a pooled nor a new rack has the key.
        /// </summary>
        public Rack FindRack(ElectronicKey rackKey)
        {
            Rack[] racks = EdsInfoToRacks(pool.GetRacks(vendorID));

            foreach (Rack rack in racks)
                if (rack.EdsInfo.Key == rackKey)
                    return rack;

            foreach (Rack rack in newRacks)
                if (rack.EdsInfo.Key == rackKey)
                    return rack;

            return null;
        }

        /// <summary>
        /// Reading module.Eds loads the description of every module in the table that has not been
        /// loaded yet. A module is matched when any rack entry in its modular section builds a key
        /// equal to this rack's key.
        /// </summary>
        public Module[] GetModules(Rack rack)
        {
            ArrayList list = new ArrayList();

            foreach (Module module in moduleTable.Values)
            {
                // A module whose description could not be loaded cannot list racks, so it is
                // passed over.
                if (module.Eds == null)
                    continue;

                foreach (RackFields rf in module.Eds.ModularSection.Racks)
                    if (rack.EdsInfo.Key == new ElectronicKey(rf.VendorID, rf.ProdType, rf.ProdCode, rf.MajorRev, rf.MinorRev))
                        list.Add(module);
            }

            return (Module[]) list.ToArray(typeof(Module));
        }

        public Module[] GetAllModules()
        {
            ArrayList list = new ArrayList();

            // Only modules whose key carries this project's vendor code are returned; other
            // modules stay reachable through GetModules(Rack).
            foreach (Module module in moduleTable.Values)
                if (module.EdsInfo.Key.VendCode == vendorID)
                    list.Add(module);

            return (Module[]) list.ToArray(typeof(Module));
        }

        /// <summary>
        /// Hashtable order is unspecified, so callers get the items in no fixed order.
        /// </summary>
        public Linear[] GetLinear()
        {
            ArrayList list = new ArrayList();

            foreach (Linear linear in linearTable.Values)
                list.Add(linear);

            return (Linear[]) list.ToArray(typeof(Linear));
        }

        /// <summary>
        /// Wraps each pooled rack once and caches the wrapper by its EdsInfo. Repeated calls
        /// therefore return the same Rack, keeping its Modified flag and loaded EDS. The Hashtable
        /// indexer yields null for an unknown key, which triggers creation.
        /// </summary>
        private Rack[] EdsInfoToRacks(Pool.EdsInfo[] racks)
        {
            int count = racks.Length;

            Rack[] ret = new Rack[count];

            for (int i = 0; i < count; i++)
            {
                Rack rack = (Rack) racksTable[racks[i]];

                if (rack == null)
                    racksTable[racks[i]] = rack = new Rack(racks[i]);

                ret[i] = rack;
            }

            return ret;
        }

        /// <summary>
        /// Same caching scheme as EdsInfoToRacks, applied to moduleTable.
        /// </summary>
        private Module[] EdsInfoToModules(Pool.EdsInfo[] modules)
        {
            int count = modules.Length;

            Module[] ret = new Module[count];

            for (int i = 0; i < count; i++)
            {
                Module module = (Module) moduleTable[modules[i]];

                if (module == null)
                    moduleTable[modules[i]] = module = new Module(modules[i]);

                ret[i] = module;
            }

            return ret;
        }

        /// <summary>
        /// Same caching scheme as EdsInfoToRacks, applied to linearTable.
        /// </summary>
        private Linear[] EdsInfoToLinear(Pool.EdsInfo[] linears)
        {
            int count = linears.Length;

            Linear[] ret = new Linear[count];

            for (int i = 0; i < count; i++)
            {
                Linear linear = (Linear) linearTable[linears[i]];

                if (linear == null)
                    linearTable[linears[i]] = linear = new Linear(linears[i]);

                ret[i] = linear;
            }

            return ret;
        }

        /// <summary>
        /// The new rack starts with zero slots. It stays only in newRacks, not in racksTable, until
        /// Save moves it.
        /// </summary>
        public Rack CreateRack()
        {
            Pool.EdsInfo ed = pool.CreateEds(true);
            DnEds eds = ed.LoadEds();

            eds.ModularSection.Slots = 0;

            Rack rack = new Rack(ed);

            newRacks.Add(rack);
            // Flagged so that Modified reports pending work and Save writes the new entry.
            rack.Modified = true;

            return rack;
        }

        public Module CreateModule()
        {
            Module module = new Module(pool.CreateEds(true));

            newModules.Add(module);
            // Entered in the table at once so GetModules and GetAllModules see it before it is
            // saved.
            moduleTable[module.EdsInfo] = module;
            module.Modified = true;

            return module;
        }

        public Linear CreateLinear()
        {
            Linear linear = new Linear(pool.CreateEds(false));

            newLinear.Add(linear);
            // Entered in the table at once so GetLinear returns it and Save writes it through the
            // linearTable loop.
            linearTable[linear.EdsInfo] = linear;

            linear.Modified = true;

            return linear;
        }

        /// <summary>
        /// Membership in the new list decides whether the pool holds an entry to remove. Unsaved
        /// items are only dropped from the list.
        /// </summary>
        public void Delete(Rack rack)
        {
            racksTable.Remove(rack.EdsInfo);

            if (newRacks.Contains(rack))
                newRacks.Remove(rack);
            else
                pool.Remove(rack.EdsInfo);
        }

        public void Delete(Module module)
        {
            moduleTable.Remove(module.EdsInfo);

            if (newModules.Contains(module))
                newModules.Remove(module);
            else
                pool.Remove(module.EdsInfo);
        }

        public void Delete(Linear linear)
        {
            linearTable.Remove(linear.EdsInfo);

            if (newLinear.Contains(linear))
                newLinear.Remove(linear);
            else
                pool.RemoveLinear(linear.EdsInfo);
        }

        /// <summary>
        /// Wraps one pooled rack entry. The EDS is loaded on first access and then held. SetEds
        /// replaces it both here and in the EdsInfo, but it leaves Modified unchanged; callers set
        /// the flag.
        /// </summary>
        public class Rack : EdsItem
        {
            public Rack(Pool.EdsInfo edsInfo)
            {
                this.edsInfo = edsInfo;
            }

            public Pool.EdsInfo EdsInfo
            {
                get
                {
                    return edsInfo;
                }
            }

            public DnEds Eds
            {
                get
                {
                    // Lazy load: each wrapper reads its entry from the pool at most once while the
                    // result is not null.
                    if (eds == null)
                        eds = edsInfo.LoadEds();

                    return eds;
                }
            }

            public bool Modified
            {
                get
                {
                    return modified;
                }

                set
                {
                    modified = value;
                }
            }

            public void SetEds(DnEds eds)
            {
                this.eds = eds;
                edsInfo.SetEds(eds);
            }

            private Pool.EdsInfo edsInfo;
            private bool modified;
            private DnEds eds;
        }

        /// <summary>
        /// Module wrapper with the same lazy loading and flag handling as Rack.
        /// </summary>
        public class Module : EdsItem
        {
            public Module(Pool.EdsInfo edsInfo)
            {
                this.edsInfo = edsInfo;
            }

            public Pool.EdsInfo EdsInfo
            {
                get
                {
                    return edsInfo;
                }
            }

            public DnEds Eds
            {
                get
                {
                    if (eds == null)
                        eds = edsInfo.LoadEds();

                    return eds;
                }
            }

            public bool Modified
            {
                get
                {
                    return modified;
                }

                set
                {
                    modified = value;
                }
            }

            public void SetEds(DnEds eds)
            {
                this.eds = eds;
                edsInfo.SetEds(eds);
            }

            private Pool.EdsInfo edsInfo;
            private bool modified;
            private DnEds eds;
        }

        /// <summary>
        /// Linear device wrapper with the same lazy loading and flag handling as Rack.
        /// </summary>
        public class Linear : EdsItem
        {
            public Linear(Pool.EdsInfo edsInfo)
            {
                this.edsInfo = edsInfo;
            }

            public Pool.EdsInfo EdsInfo
            {
                get
                {
                    return edsInfo;
                }
            }

            public DnEds Eds
            {
                get
                {
                    if (eds == null)
                        eds = edsInfo.LoadEds();

                    return eds;
                }
            }

            public bool Modified
            {
                get
                {
                    return modified;
                }

                set
                {
                    modified = value;
                }
            }

            public void SetEds(DnEds eds)
            {
                this.eds = eds;
                edsInfo.SetEds(eds);
            }

            private Pool.EdsInfo edsInfo;
            private bool modified;
            private DnEds eds;
        }

        /// <summary>
        /// Common surface of the three wrappers, so editor code can handle any item without knowing
        /// its kind.
        /// </summary>
        public interface EdsItem
        {
            DnEds Eds { get; }
            Pool.EdsInfo EdsInfo { get; }
            bool Modified { get; set; }
            void SetEds(DnEds eds);
        }

        private UInt16 vendorID;
        private Pool pool;

        /// <summary>
        /// Cache of Rack wrappers keyed by pooled EdsInfo, filled by EdsInfoToRacks and by Save.
        /// </summary>
        private Hashtable racksTable = new Hashtable();
        /// <summary>
        /// All module wrappers, pooled and new, keyed by EdsInfo.
        /// </summary>
        private Hashtable moduleTable = new Hashtable();
        /// <summary>
        /// All linear wrappers, pooled and new, keyed by EdsInfo.
        /// </summary>
        private Hashtable linearTable = new Hashtable();

        /// <summary>
        /// Created items not yet saved; Save empties these lists, and Delete uses them to tell
        /// unsaved items from pooled ones.
        /// </summary>
        private ModuleCollection newModules = new ModuleCollection();
        private RackCollection newRacks = new RackCollection();
        private LinearCollection newLinear = new LinearCollection();
    }
}
