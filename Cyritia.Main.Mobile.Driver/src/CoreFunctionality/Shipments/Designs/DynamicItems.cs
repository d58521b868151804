/*
 * Item holding separate header and value item lists, both starting empty rather than null, plus an
 * items-per-row count.
 */
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class DynamicItems : ItemBase
{
    public List<ItemBase> Headers { get; set; } = new List<ItemBase>();

    public List<ItemBase> Values { get; set; } = new List<ItemBase>();

    public int ItemsPerRow { get; set; }
}
