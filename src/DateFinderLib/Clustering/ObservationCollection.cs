/*
 * A list of observations that can be copied as a whole, so clustering code can work on copies of
 * clusters.
 */
namespace DateExtractor.Clustering
{
    using System;
    using System.Collections.Generic;

    internal class ObservationCollection<T> : List<Observation<T>> where T : class, ICloneable
    {
        public ObservationCollection()
            : base()
        { }

        public ObservationCollection(IEnumerable<Observation<T>> initialObservations)
            : base(initialObservations)
        { }

        /// <summary>
        /// Builds new Observation wrappers that share each original's Data object and start with no
        /// Cluster; Cluster's copy constructor then points them at its new owner.
        /// </summary>
        internal ObservationCollection<T> Clone()
        {
            var clone = new ObservationCollection<T>();
            foreach (var item in this)
            {
                clone.Add(item.Clone());
            }

            return clone;
        }
    }
}
