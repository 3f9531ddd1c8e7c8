/*
 * Holds device models with unique MAC addresses, exposed read-only so changes go through Add and
 * Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DTPlusCameraCommon.Data {
    public class DeviceTable {
        public IReadOnlyList<DeviceModel> Items {
            get {
                return _items;
            }
        }
        public void Add(DeviceModel item) {
            if (item == null) {
                throw new ArgumentException("item == null");
            }
            // Each add scans all stored items, rejecting any whose MAC address equals the new one.
            if (_items.Any(x => x.MACAddress == item.MACAddress)) {
                throw new ArgumentException("x.MACAddress == item.MACAddress");
            }
            _items.Add(item);
        }
    
        public bool Remove(DeviceModel item) {
            // Returns false when the item is absent.
            return _items.Remove(item);
        }
    
        private List<DeviceModel> _items = new List<DeviceModel>();
    }
}
