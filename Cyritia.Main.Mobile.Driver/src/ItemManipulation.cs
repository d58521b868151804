/*
 * Wraps filtering and sorting steps for Item lists as objects that each hold a sequence transform,
 * an optional comparer and an optional enabled check. Apply runs the transform with either the
 * given parameter or the stored Param. ItemFilter turns a predicate into a Where step. ItemSorter
 * turns a key function into OrderBy or ThenBy, so sorters applied one after another build primary,
 * then secondary ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver
{
    public class ItemListManipulator
    {
        private readonly Func<IEnumerable<Item>, object, IEnumerable<Item>> _manipulator;
        private readonly Func<object, object, int>? _comparer;
        private readonly Func<bool>? _enabledChecker;

        public object Param { get; set; }
        /// <summary>
        /// With no checker the manipulator counts as enabled.
        /// </summary>
        public bool Enabled => _enabledChecker?.Invoke() ?? true;
        public bool ReverseOnDescending { get; set; } = true;

        public ItemListManipulator(
            Func<IEnumerable<Item>, object, IEnumerable<Item>> manipulator,
            Func<object, object, int>? comparer = null,
            Func<bool>? enabledChecker = null
            )
        {
            _manipulator = manipulator;
            _comparer = comparer;
            _enabledChecker = enabledChecker;
        }

        public IEnumerable<Item> Apply(IEnumerable<Item> items, object param = null)
        {
            // A null argument falls back to Param, so a stored Param cannot be overridden with
            // null.
            return _manipulator(items, param ?? Param);
        }

        /// <summary>
        /// Without a comparer everything compares as equal (0). The sign is flipped only when both
        /// values are Items and ReverseOnDescending is set. For example, comparer 1 with descending
        /// gives -1. Non-Item values keep the comparer's sign.
        /// </summary>
        public int Compare(object x, object y, bool IsSortingDescending)
        {
            if (_comparer == null)
                return 0;

            var r = _comparer(x, y);
            if (x is Item && y is Item && ReverseOnDescending)
                r *= IsSortingDescending ? -1 : 1;

            return r;
        }
    }

    public class ItemFilter : ItemListManipulator
    {
        public ItemFilter(
            Func<Item, bool> filter,
            Func<bool>? enabledChecker = null,
            bool isReverse = false) :
            base(
                manipulator:
                    (items, _) =>
                        items.Where(isReverse ? Util.Complement(filter) : filter),
                comparer: null,
                enabledChecker
                )
        { }

        public ItemFilter(
            Func<IEnumerable<Item>, object, IEnumerable<Item>> manipulator,
            Func<bool>? enabledChecker = null) :
            base(manipulator, null, enabledChecker)
        { }
    }

    public class ItemSorter : ItemListManipulator
    {
        public ItemSorter(
            Func<Item, object> sortKeyFn,
            Func<object, object, int> comparerFn) :
            base(
                manipulator: (items, param) =>
                {
                    // Only a bool parameter selects the direction. Anything else sorts ascending
                    // and starts a fresh ordering.
                    if (param is bool isDescending)
                    {
                        // Input already ordered by an earlier sorter gets this key added as a
                        // tie-breaker instead of replacing the earlier order.
                        if (items is IOrderedEnumerable<Item> ordered)
                            return isDescending
                                ? ordered.ThenByDescending(sortKeyFn)
                                : ordered.ThenBy(sortKeyFn);
                        else
                            return isDescending
                                ? items?.OrderByDescending(sortKeyFn)
                                : items?.OrderBy(sortKeyFn);
                    }
                    else
                        return items?.OrderBy(sortKeyFn);
                },
                comparer: comparerFn
                )
        { }

        /// <summary>
        /// The custom manipulator must return an ordered sequence so that later sorters can chain
        /// ThenBy onto it.
        /// </summary>
        public ItemSorter(
            Func<IEnumerable<Item>, object,
            IOrderedEnumerable<Item>> manipulator,
            Func<object, object, int> comparer,
            Func<bool>? enabledChecker = null) :
            base(manipulator, comparer, enabledChecker)
        { }
    }
}
