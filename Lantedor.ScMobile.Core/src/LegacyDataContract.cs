/*
 * Pairs a legacy store key with the contract type recorded for it, which may be null.
 */
using System;

namespace Lantedor.ScMobile.Core {

    public class LegacyDataContract {
        public Type DataContractType { get; set; }
        public string StoreKey { get; set; }
    }
}
