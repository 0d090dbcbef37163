/*
 * Splits the quantity of one move item into child logistic units that all point to one master
 * unit, making a separate move for each child. If the caller gives no master unit, a new one is
 * generated first. Each pass of the loop reuses and changes the caller's MoveItemInfo.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Data.DataObjects;

namespace Fensanix.Sbo.Logex.Dallalio.Providers
{
    public class PmxDallalioMoveProvider : PmxMoveProvider{

        private readonly static ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public PmxDallalioMoveProvider() {
        }

        public PmxDallalioMoveProvider(PmxDbConnection conn) {
            Connection = conn;
        }

        public void CreateMasterAndChildSSCC(MoveItemInfo moveItem, double totalQuantity, double childSSCCQuantity, int? masterLUID) {
            PmxLogisticUnitIDProvider luidProvider = new PmxLogisticUnitIDProvider(Connection);
            PmxInventoryProvider inventoryProvider = new PmxInventoryProvider(Connection);
            double remainingQuantity = totalQuantity;
            List<MoveItemInfo> moves = new List<MoveItemInfo>();
            // A null master ID makes a new master unit, so every child made in this call shares
            // it.
            if (!masterLUID.HasValue) {
                masterLUID = luidProvider.GenerateNewLogisticUnit(null);
            }
            // Runs once per child, rounding up. For example, a total of 25 with children of 10
            // gives Ceiling(2.5) = 3 passes with quantities 10, 10 and 5.
            for (double i = 0; i < Math.Ceiling(totalQuantity / childSSCCQuantity); i++) {
                // Every child takes the full child quantity except the last, which takes only what
                // is left.
                double quantityValue = (remainingQuantity <= childSSCCQuantity) ? remainingQuantity : childSSCCQuantity;
                moveItem.Quantity = quantityValue;
                moveItem.MasterLUID = masterLUID;
                // Each child gets a new logistic unit ID, so no two children share a destination
                // unit.
                moveItem.DestinationLogisticUnitIdentKey = luidProvider.GenerateNewLogisticUnit(null);
                moves.Add(moveItem);
                // Sends one move per child. A fresh list is used next, so the same changed item
                // object is never sent twice; when the loop ends, the caller's item keeps the last
                // child's values.
                MakeMoveFromMoveItemInfoList(moves);
                moves = new List<MoveItemInfo>();
                remainingQuantity -= childSSCCQuantity;
            }
        }
    }
}
