/*
 * Checks two helpers: the enum description lookup, and the observable collection that adds,
 * replaces and removes ranges, which is checked by recording each CollectionChanged event it
 * raises.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AppClient.Helpers;
using AppClient.Models;
using Xunit;

namespace AppClient002.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DescriptionsComeFromTheAttributeElseTheName()
        {
            // A member with a description attribute gives that text. A member without one, like
            // WasherArrive, falls back to its own name.
            Assert.Equal("Tarjeta", PaymentMethodEnum.CARD.GetDescription());
            Assert.Equal("Efectivo", PaymentMethodEnum.CASH.GetDescription());
            Assert.Equal("WasherArrive", WashStatusEnum.WasherArrive.GetDescription());
            // A cast value that matches no member gives its number as text, the way Enum.ToString
            // does.
            Assert.Equal("7", ((PaymentMethodEnum)7).GetDescription());
        }

        [Fact]
        public void RangesRaiseOneEventEach()
        {
            // It starts with two items, so the added range must begin at index 2.
            var list = new ObservableRangeCollection<int>(new[] { 1, 2 });
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            // Three items raise one Add event whose NewStartingIndex is the count before adding
            // (2) and whose NewItems hold all three.
            list.AddRange(new[] { 3, 4, 5 });
            Assert.Single(events);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(2, events[0].NewStartingIndex);
            Assert.Equal(new[] { 3, 4, 5 }, events[0].NewItems.Cast<int>());

            events.Clear();
            // ReplaceRange, an AddRange that asks for Reset, and RemoveRange each raise one Reset
            // event. The list goes [9], then [9,7,8], then [7,8], and the absent 42 is ignored.
            list.ReplaceRange(new[] { 9 });
            list.AddRange(new[] { 7, 8 }, NotifyCollectionChangedAction.Reset);
            list.RemoveRange(new[] { 9, 42 });
            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.Equal(NotifyCollectionChangedAction.Reset, e.Action));
            Assert.Equal(new[] { 7, 8 }, list);
            // A null range throws instead of being treated as empty.
            Assert.Throws<ArgumentNullException>(() => list.AddRange(null));
        }
    }
}
