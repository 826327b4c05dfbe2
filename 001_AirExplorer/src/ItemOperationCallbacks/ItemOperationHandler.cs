/*
 * Declares a delegate for callbacks that receive an account link and a list of cloud items.
 */
using System.Collections.Generic;
using CloudClient.Model;

namespace ItemOperationCallbacks
{
    internal delegate void ItemOperationHandler(AccountLink manager, List<ICloudItem> items);
}
