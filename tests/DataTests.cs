/*
 * Tests the small data types: Observable change events, MessageBus delivery and unsubscription,
 * Cell equality, CellSet geometry and Array2D bounds, each against values worked out by hand.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Core.DataBinding;
using GalsaNia.Core.Game;
using GalsaNia.Core.Messages;
using Xunit;
using static GalsaNia.Core.Tests.World;

namespace GalsaNia.Core.Tests
{
    public class DataTests
    {
        [Fact]
        public void ObservableTellsOfEachSetAndIgnoresSetsFromItsHandlers()
        {
            var observable = new Observable<int>(1);
            var seen = new List<int>();
            observable.ValueChanged += () =>
            {
                seen.Add(observable.Value);
                // Expected to have no effect: the value ends at 7, not 99, and seen gets no extra
                // entries.
                observable.Value = 99;
            };

            observable.Value = 5;
            // Setting an equal value still raises ValueChanged, giving the second 5.
            observable.Value = 5;
            IObservable untyped = observable;
            untyped.SetValue(7);

            Assert.Equal(new[] { 5, 5, 7 }, seen);
            Assert.Equal(7, untyped.GetValue());
            Assert.Equal(7, (int)observable);
            Assert.Throws<InvalidCastException>(() => untyped.SetValue("8"));
        }

        [Fact]
        public void BusDeliversByTypeInOrderUntilTheTokenIsDisposed()
        {
            var bus = new MessageBus();
            var heard = new List<string>();
            MessageSubscriptionToken once = null;
            // Declared first so this handler can dispose its own token during the first publish.
            once = bus.Subscribe<MessageBase>(m => { heard.Add("once"); once.Dispose(); });
            var token = bus.Subscribe<MessageBase>(m => heard.Add("each"));
            bus.Subscribe<string>(heard.Add);

            bus.Publish(new MessageBase(this));
            bus.Publish(new MessageBase(this));
            token.Dispose();
            bus.Publish(new MessageBase(this));
            bus.Publish("text");
            bus.Publish(3);

            // First publish: once, each; second: each alone; third, after Dispose: nothing; then
            // text.
            Assert.Equal(new[] { "once", "each", "each", "text" }, heard);
        }

        [Fact]
        public void CellsAreEqualByPosition()
        {
            // Equality and hash use only X and Y, so both (1, 2) cells make one entry, hashed as
            // 1*31+2 = 33.
            var set = new HashSet<Cell> { C(1, 2), C(1, 2), C(2, 1) };

            Assert.Equal(2, set.Count);
            Assert.True(C(1, 2) == C(1, 2));
            Assert.True(C(1, 2) != null);
            Assert.False(C(1, 2).Equals(C(2, 1)));
            Assert.NotEqual(C(0, 0), Cell.Empty);
            Assert.Equal(C(3, 1), C(1, 2).Translated(2, -1));
        }

        [Fact]
        public void CellSetKeepsRectanglesAndTurnsAboutAPoint()
        {
            var set = new CellSet(1, 1, 3, 2);
            set.Add(C(1, 1));
            set.Add(6, 6, 1, 1);

            // The 3x2 rectangle gives six cells, the repeated (1, 1) adds none and (6, 6) makes
            // seven.
            Assert.Equal(7, set.Count);
            Assert.Equal(new[] { 1, 1, 6, 6 }, new[] { set.Bounds.X, set.Bounds.Y, set.Bounds.Width, set.Bounds.Height });
            Assert.Equal(C(1, 1), set.GetTopLeftCell());
            set.Remove(new CellSet(6, 6, 1, 1));

            var turned = set.RotatedAround(1, 1, Math.PI / 2);
            // A quarter turn about (1, 1) maps (x, y) to (2 - y, x); (3, 2) lands on (0, 3).
            Assert.Equal(new[] { (0, 1), (0, 2), (0, 3), (1, 1), (1, 2), (1, 3) }, Sorted(turned));
            var target = new CellSet(9, 9, 1, 1);
            set.TranslatedCopyTo(-1, 0, target);
            Assert.Equal(Sorted(set.Translated(-1, 0)), Sorted(target));

            float x, y;
            set.CalcBarycenter(out x, out y);
            // X values 1, 2, 3 twice each average 2; Y values 1 and 2 average 1.5.
            Assert.Equal(new[] { 2f, 1.5f }, new[] { x, y });
            Assert.Equal(C(2, 1), set.GetClosest(2.2f, 1.1f));

            var empty = new CellSet(0, 0, 0, 0);
            empty.CalcBarycenter(out x, out y);
            Assert.Null(empty.GetClosest(x, y));
            Assert.Equal(0, empty.Bounds.Width);
        }

        [Fact]
        public void ArrayAnswersOutsideItsBoundsWithTheGivenValue()
        {
            var array = new CellSet(2, 3, 2, 1).ToArray(7);
            array.set(3, 3, 0);

            // The cells (2, 3) and (3, 3) give bounds from left 2, top 3 to exclusive right 4,
            // bottom 4.
            Assert.Equal(new[] { 2, 3, 4, 4 }, new[] { array.left, array.top, array.right, array.bottom });
            Assert.Equal(7, array.get(2, 3, -1));
            Assert.Equal(0, array.get(3, 3, -1));
            // x = 4 equals right, which is exclusive, so the outside value comes back.
            Assert.Equal(-1, array.get(4, 3, -1));
            Assert.Equal(7, array.localGet(0, 0, -1));

            var clipped = array.clipped(3, 0, 5, 5);
            // left max(3, 2) = 3, top max(0, 3) = 3, right min(8, 4) = 4, bottom min(5, 4) = 4.
            Assert.Equal(new[] { 3, 3, 4, 4 }, new[] { clipped.left, clipped.top, clipped.right, clipped.bottom });
            var copy = array.clone();
            copy.set(2, 3, 1);
            Assert.Equal(7, array.get(2, 3, -1));
        }
    }
}
