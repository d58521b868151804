/*
 * Builds an in-memory keyword index over a list of items and answers free-text searches and field
 * suggestions from it. InitializeAsync copies the items into a list, builds the index on a
 * background thread, then stores both. Search and GetSuggestionsWithFields only read those two
 * fields and depend on them matching, because index entries hold item positions in that list. Most
 * index keys are lowercase tokens of the form "label:value".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyritia.Main.Mobile.Driver.Models;
using Resx = Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;

namespace Cyritia.Main.Mobile.Driver
{
    public class ItemSearchHelper
    {
        /// <summary>
        /// Taken by every index build, so two builds on this instance never run their loops at the
        /// same time; the search methods do not take it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Maps each key to the positions of the items that produced it; a position can appear more
        /// than once when one item yields the same key twice.
        /// </summary>
        private Dictionary<string, List<int>> _index = new Dictionary<string, List<int>>();
        /// <summary>
        /// Read only by Search, which turns stored positions back into items.
        /// </summary>
        private IEnumerable<Item> _items;

        public async Task InitializeAsync(IEnumerable<Item> items)
        {
            try
            {
                // The index is swapped in only after the background build has finished, never
                // while it is partly built, and together with the items it was built from.
                var snapshot = items.ToList();
                _index = await CreateIndexAsync(snapshot);
                _items = snapshot;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so a failed build leaves the previous
                // index and items in place: the empty index and null items on first use.
                Util.LogError(exception, null);
            }
        }

        /// <summary>
        /// Looks up a localized label by prefixing the field name with "DSP_", so keys use the
        /// localized text rather than the property name.
        /// </summary>
        private static string GetTerm(string propName) => Resx.GetLocalized("DSP_" + propName);

        private async Task<Dictionary<string, List<int>>> CreateIndexAsync(IEnumerable<Item> items)
        {
            var result = new Dictionary<string, List<int>>();
            await Task.Run(() =>
            {
                lock (_lock)
                {
                    // Position of the item in enumeration order, which Search uses to index into
                    // the same list.
                    var id = 0;
                    foreach (var item in items)
                    {
                        // Each field becomes the cleaned label, a colon and the raw value, then is
                        // tokenized. For example, label "City" with value "St. Louis" gives
                        // "city:st" and " louis", and a null value leaves just "city:". The item
                        // id is added without a label. The package fields use fixed, unlocalized
                        // labels, with all package values joined by spaces.
                        var keys = Tokenize(item.Id.ToString())
                            .Concat(Tokenize(CleanString(GetTerm("CURRENTSTATUS")) + ":" + item.ViewModel.CURRENTSTATUS))
                            .Concat(Tokenize(CleanString(GetTerm("ROUTENAME")) + ":" + item.ViewModel.ROUTENAME))
                            .Concat(Tokenize(CleanString(GetTerm("ORDERID")) + ":" + item.ViewModel.ORDERID))
                            .Concat(Tokenize(CleanString(GetTerm("ORDERRECEIVER")) + ":" + item.ViewModel.ORDERRECEIVER))
                            .Concat(Tokenize(CleanString(GetTerm("CUSTOMER")) + ":" + item.ViewModel.CUSTOMER))
                            .Concat(Tokenize(CleanString(GetTerm("CUSTOMERREFERENCE")) + ":" + item.ViewModel.CUSTOMERREFERENCE))
                            .Concat(Tokenize(CleanString(GetTerm("CUSTOMERREFERENCEPHONE")) + ":" + item.ViewModel.CUSTOMERREFERENCEPHONE))
                            .Concat(Tokenize(CleanString(GetTerm("CUSTOMERREFERENCEMOBILEPHONE")) + ":" + item.ViewModel.CUSTOMERREFERENCEMOBILEPHONE))
                            .Concat(Tokenize(CleanString(GetTerm("CUSTOMERCODE")) + ":" + item.ViewModel.CUSTOMERCODE))
                            .Concat(Tokenize(CleanString(GetTerm("FREIGHTBILL")) + ":" + item.ViewModel.FREIGHTBILL))
                            .Concat(Tokenize(CleanString(GetTerm("EXTERNALMESSAGE")) + ":" + item.ViewModel.EXTERNALMESSAGE))
                            .Concat(Tokenize(CleanString(GetTerm("DRIVERMESSAGE")) + ":" + item.ViewModel.DRIVERMESSAGE))
                            .Concat(Tokenize(CleanString(GetTerm("MESSAGEEXTRA")) + ":" + item.ViewModel.MESSAGEEXTRA))
                            .Concat(Tokenize(CleanString(GetTerm("DRIVERMESSAGETO")) + ":" + item.ViewModel.DRIVERMESSAGETO))
                            .Concat(Tokenize(CleanString(GetTerm("DRIVERMESSAGEFROM")) + ":" + item.ViewModel.DRIVERMESSAGEFROM))
                            .Concat(Tokenize(CleanString(GetTerm("SENDERINSTRUCTION")) + ":" + item.ViewModel.SENDERINSTRUCTION))
                            .Concat(Tokenize(CleanString(GetTerm("SENDERREFERENCE")) + ":" + item.ViewModel.SENDERREFERENCE))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESSINFOFROM")) + ":" + item.ViewModel.ADDRESSINFOFROM))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESSFROM")) + ":" + item.ViewModel.ADDRESSFROM))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESS2FROM")) + ":" + item.ViewModel.ADDRESS2FROM))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESS3FROM")) + ":" + item.ViewModel.ADDRESS3FROM))
                            .Concat(Tokenize(CleanString(GetTerm("CITYFROM")) + ":" + item.ViewModel.CITYFROM))
                            .Concat(Tokenize(CleanString(GetTerm("ZIPCODEFROM")) + ":" + item.ViewModel.ZIPCODEFROM))
                            .Concat(Tokenize(CleanString(GetTerm("STREETCOMPLETEFROM")) + ":" + item.ViewModel.STREETCOMPLETEFROM))
                            .Concat(Tokenize(CleanString(GetTerm("PHONEFROM")) + ":" + item.ViewModel.PHONEFROM))
                            .Concat(Tokenize(CleanString(GetTerm("COMPANYFROM")) + ":" + item.ViewModel.COMPANYFROM))
                            .Concat(Tokenize(CleanString(GetTerm("RECEIVERREFERENCE")) + ":" + item.ViewModel.RECEIVERREFERENCE))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESSINFOTO")) + ":" + item.ViewModel.ADDRESSINFOTO))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESSTO")) + ":" + item.ViewModel.ADDRESSTO))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESS2TO")) + ":" + item.ViewModel.ADDRESS2TO))
                            .Concat(Tokenize(CleanString(GetTerm("ADDRESS3TO")) + ":" + item.ViewModel.ADDRESS3TO))
                            .Concat(Tokenize(CleanString(GetTerm("CITYTO")) + ":" + item.ViewModel.CITYTO))
                            .Concat(Tokenize(CleanString(GetTerm("ZIPCODETO")) + ":" + item.ViewModel.ZIPCODETO))
                            .Concat(Tokenize(CleanString(GetTerm("STREETCOMPLETETO")) + ":" + item.ViewModel.STREETCOMPLETETO))
                            .Concat(Tokenize(CleanString(GetTerm("PHONETO")) + ":" + item.ViewModel.PHONETO))
                            .Concat(Tokenize(CleanString(GetTerm("COMPANYTO")) + ":" + item.ViewModel.COMPANYTO))
                            .Concat(Tokenize(CleanString("PACKAGEID") + ":" + string.Join(" ", item.ViewModel.PACKAGE.Select(p => p.PACKAGEID))))
                            .Concat(Tokenize(CleanString("PACKAGETYPE") + ":" + string.Join(" ", item.ViewModel.PACKAGE.Select(p => p.PACKAGETYPE))))
                            .ToList();

                        foreach (var key in keys)
                        {
                            if (result.ContainsKey(key))
                            {
                                result[key].Add(id);
                            }
                            else
                            {
                                result[key] = new List<int> { id };
                            }
                        }

                        id++;
                    }
                }
            }, new System.Threading.CancellationTokenSource().Token);

            return result;
        }

        /// <summary>
        /// Lowercases with the current culture and splits only on . , ; ! and ?, dropping empty
        /// parts. Spaces and colons stay inside tokens, so "Main St, 12" gives "main st" and " 12".
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            return text.ToLower().Split(new[] { '.', ',', ';', '!', '?' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public List<Item> Search(string query)
        {
            // An empty query gives no tokens, so the method returns null.
            var keyEntries = Tokenize(query);
            HashSet<int> mergedIds = null;

            foreach (var token in keyEntries)
            {
                // Matches by substring, not equality. A token such as "12" hits the id key "12"
                // and every "label:value" key containing it, including matches on the label part.
                var keyValues = _index.Where(x => x.Key.Contains(token, StringComparison.InvariantCultureIgnoreCase)).ToList();

                if (keyValues.Any())
                {
                    foreach (var keyEntry in keyValues)
                    {
                        var ids = new HashSet<int>(_index[keyEntry.Key]);

                        if (mergedIds == null)
                        {
                            mergedIds = ids;
                        }
                        else
                        {
                            // Results from all tokens and keys are combined by union, so an item
                            // matches if any token matches any of its keys; the set also drops
                            // duplicate positions.
                            mergedIds.UnionWith(ids);
                        }
                    }
                }
            }

            if (mergedIds == null)
            {
                // Null, rather than an empty list, means no token matched any key.
                return null;
            }

            // Positions are mapped back to items of the stored list, in set order with no ranking.
            return mergedIds.Select(id => _items.ToList()[id]).ToList();
        }

        public IEnumerable<Tuple<string, string>> GetSuggestionsWithFields(string input)
        {
            var keyEntries = Tokenize(input);

            var results = new List<string>();

            foreach (var token in keyEntries)
            {
                // Only keys with a colon take part, so the bare item id is never suggested. The
                // token is matched against the text between the first and second colon, so
                // anything after a second colon is ignored.
                var keyValues = _index.Where(x => x.Key.Split(':').Count() > 1 && x.Key.Split(':')[1].Contains(token, StringComparison.InvariantCultureIgnoreCase)).ToList();

                if (keyValues.Any())
                {
                    foreach (var key in keyValues)
                    {
                        results.Add(key.Key);
                    }
                }
            }

            // Each matching key becomes a (label, value) pair. The projection is lazy, and a key
            // matched by several tokens is returned once per token.
            return results.Select(r =>
            {
                var elements = r.Split(':');
                return new Tuple<string, string>(elements[0], elements[1]);
            });
        }

        /// <summary>
        /// Strips underscores, parentheses, periods and commas from a label, so Tokenize never
        /// splits the label itself apart.
        /// </summary>
        private string CleanString(string str)
        {
            foreach (var remove in new[] { "_", "(", ")", ".", "," })
                str = str.Replace(remove, string.Empty);

            return str;
        }
    }
}
