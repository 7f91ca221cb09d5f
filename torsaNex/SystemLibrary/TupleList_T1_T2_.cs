/*
 * Lists of Tuple pairs, triples and quadruples, each with an Add overload that takes the
 * components separately and wraps them in a new Tuple, which also lets collection initializers use
 * { a, b } entries. Each type also has a copy constructor.
 */
using Rage;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace torsaNex.SystemLibrary
{
    public class TupleList<T1, T2> : List<Tuple<T1, T2>>
    {
        /// <summary>
        /// Adds each element of tuplelist in order, so the new list shares the same tuple objects
        /// rather than copies of them; a null tuplelist throws when the foreach starts.
        /// </summary>
        public TupleList(TupleList<T1, T2> tuplelist)
        {
            foreach (var element in tuplelist)
            {
                base.Add(element);
            }
        }

        public TupleList() { }

        public void Add(T1 item, T2 item2)
        {
            Add(new Tuple<T1, T2>(item, item2));
        }
    }

    public class TupleList<T1, T2, T3> : List<Tuple<T1, T2, T3>>
    {
        public TupleList() { }

        public TupleList(TupleList<T1, T2, T3> tuplelist)
        {
            foreach (var element in tuplelist)
            {
                base.Add(element);
            }
        }

        public void Add(T1 item, T2 item2, T3 item3)
        {
            Add(new Tuple<T1, T2, T3>(item, item2, item3));
        }
    }

    public class TupleList<T1, T2, T3, T4> : List<Tuple<T1, T2, T3, T4>>
    {
        public TupleList() { }

        public TupleList(TupleList<T1, T2, T3, T4> tuplelist)
        {
            foreach (var element in tuplelist)
            {
                base.Add(element);
            }
        }

        public void Add(T1 item, T2 item2, T3 item3, T4 item4)
        {
            Add(new Tuple<T1, T2, T3, T4>(item, item2, item3, item4));
        }
    }
}
