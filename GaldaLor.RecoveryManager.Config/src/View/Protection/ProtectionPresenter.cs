/*
 * Manages the list of SnapMirror and SnapVault entries in the ServiceConfiguration through a
 * protection view. Entries can be added or edited through a wizard, deleted after confirmation,
 * and moved up or down. Every completed change saves the configuration and refreshes the view's
 * list. Config must be assigned first, because its setter binds the view to the list that every
 * later call works on.
 */
using System;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    public class ProtectionPresenter : IServiceConfigSetter
    {
        private readonly IProtectionView View;

        public ProtectionPresenter(IProtectionView view)
        {
            this.View = view;
        }

        private ServiceConfiguration _config;
        public ServiceConfiguration Config
        {
            private get
            {
                return _config;
            }
            set
            {
                _config = value;
                // Binds the view to this configuration's SnapConfigs list. Assigning a new
                // configuration binds the view again.
                View.SetupDatabinding(Config.SnapConfigs);
            }
        }

        public void AddSnapMirror()
        {
            var snapConfig = new SnapConfig { Type = SnapConfigType.SnapMirror };
            AddLaunchWizard(snapConfig);
        }
        public void AddSnapVault()
        {
            var snapConfig = new SnapConfig { Type = SnapConfigType.SnapVault };
            AddLaunchWizard(snapConfig);
        }

        private void AddLaunchWizard(SnapConfig item)
        {
            // A null result means the wizard was cancelled, and nothing is changed or saved.
            SnapConfig result = View.ShowProtectionWizard(item);
   
            if (result == null)
            {
                // user canceled
                return;
            }

            var dupes = Config.SnapConfigs.FindAll(delegate(SnapConfig config)
            {
                // Two entries count as duplicates when Type, VfilerOrVserver, Destination and
                // Volume all match. No other fields are compared.
                if (config.Type.Equals(result.Type) &&
                    config.VfilerOrVserver.Equals(result.VfilerOrVserver) &&
                    config.Destination.Equals(result.Destination) &&
                    config.Volume.Equals(result.Volume))
                {
                    return true;
                }
                else
                    return false;
            });
            if (dupes.Count > 0)
            {
                String message = String.Format("Duplicate found in list, {0} not added", result.Type);
                View.ShowUserError(1020, message);
            }
            else
            {
               Config.SnapConfigs.Add(result);
            }

            // Runs whether or not the entry was added, so a rejected duplicate still saves and
            // refreshes.
            Config.Save();
            View.RefreshList();
        }

        public void Edit(int index)
        {
            EditLaunchWizard(Config.SnapConfigs[index], index);
        }

        private void EditLaunchWizard(SnapConfig item, int index)
        {
            SnapConfig result = View.ShowProtectionWizard(item);

            if (result == null)
            {
                // user canceled
                return;
            }

            // Make a copy and remove the item from the copy
            // Then we can compare the result with the possible duplicates in the copy
            SnapConfigList copy = Config.SnapConfigs.Clone();
            // Removes the entry being edited, so an unchanged entry does not match itself. For
            // example, editing index 2 of five entries compares the result against the other four.
            copy.RemoveAt(index);

            var dupes = copy.FindAll(delegate(SnapConfig config)
            {
                // Uses SnapConfig.Equals, not the four-field test used when adding.
                if (config.Equals(result))
                {
                    return true;
                }
                else
                    return false;
            });
            if (dupes.Count > 0)
            {
                String message = String.Format("{0} found in list, changes not saved", result.Type);
                View.ShowUserError(1021, message);
            }
            else
            {
                // Replace the old value with new value
                Config.SnapConfigs[index] = result;
            }

            Config.Save();
            View.RefreshList();
        }

        public void Delete(int index)
        {
            // Only an explicit true from the view goes on to remove the entry.
            if (View.AskUserToConfirmDelete() == false)
            {
                return;
            }
            
            Config.SnapConfigs.RemoveAt(index);
            Config.Save();
            View.RefreshList();
        }

        public int MoveDown(int fromIndex)
        {
            // Returns the new index so the caller can reselect the item. No range check is made
            // here, so the caller must keep toIndex inside the list.
            int toIndex = fromIndex + 1;
            MoveItem(fromIndex, toIndex);
            return toIndex;
        }

        public int MoveUp(int fromIndex)
        {
            int toIndex = fromIndex - 1;
            MoveItem(fromIndex, toIndex);
            return toIndex;
        }

        private void MoveItem(int fromIndex, int toIndex)
        {
            // Remove, then insert. For [A,B,C], MoveItem(0,1) gives [B,C] and then [B,A,C].
            var item = Config.SnapConfigs[fromIndex];
            Config.SnapConfigs.RemoveAt(fromIndex);
            Config.SnapConfigs.Insert(toIndex, item);
            Config.Save();
            View.RefreshList();
        }
    }
}
