/*
 * Groups observations with a k-means loop whose numbers all come from an IKMeansClusterCalculator:
 * it picks k, the initial split, each centroid and each distance. KMeansClusterAlgorithm wraps
 * each added item in an Observation holding a clone of it and seeds k Cluster objects from the
 * calculator's initial partition. It then alternates between recomputing the centroids of changed
 * clusters and moving each observation to its nearest centroid, until no cluster's membership
 * changes. Cluster and Observation stay in step: an observation records its cluster, and moving it
 * marks both the old and the new cluster as modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DateExtractor.Clustering
{
    /// <summary>
    /// Holds one group of observations, the centroid last computed for it and a flag recording
    /// membership changes since that computation.
    /// </summary>
    internal class Cluster<T> where T : class, ICloneable
    {
        private IKMeansClusterCalculator<T> calculationProvider;
        private ObservationCollection<T> observations;
        private object centroid;
        /// <summary>
        /// Set by AddObservation and RemoveObservation, and cleared by CalculateCentroid; the
        /// algorithm repeats while any cluster has it set.
        /// </summary>
        private bool membersChanged;

        public bool IsModified
        {
            get { return membersChanged; }
        }

        public object Centroid
        {
            get { return centroid; }
        }

        public ObservationCollection<T> Observations
        {
            get { return observations; }
        }

        /// <summary>
        /// observations stays null until LoadObservations runs, so that call must come before
        /// AddObservation or RemoveObservation.
        /// </summary>
        public Cluster(IKMeansClusterCalculator<T> clusterCalculator)
        {
            calculationProvider = clusterCalculator;
        }

        /// <summary>
        /// Shares the flag, the centroid object and the calculator, but gives the copy its own
        /// observation wrappers pointing back at it. The copy can then be sorted and trimmed
        /// without moving the original's members, though the wrapped data is still shared.
        /// </summary>
        public Cluster(Cluster<T> toCopy)
        {
            membersChanged = toCopy.membersChanged;
            centroid = toCopy.centroid;
            calculationProvider = toCopy.calculationProvider;

            if (toCopy.observations != null)
            {
                observations = toCopy.observations.Clone();
                foreach (var o in observations)
                {
                    o.Cluster = this;
                }
            }
        }

        public void CalculateCentroid()
        {
            membersChanged = false;
            centroid = calculationProvider.CalculateCentroid(observations);
        }

        /// <summary>
        /// Points each given observation at this cluster; it neither removes them from a previous
        /// cluster nor sets the modified flag.
        /// </summary>
        public void LoadObservations(ObservationCollection<T> initialObservations)
        {
            observations = new ObservationCollection<T>(initialObservations);
            observations.ForEach((o) => { o.Cluster = this; });
        }

        public void RemoveObservation(Observation<T> observation)
        {
            if (observations.Remove(observation))
            {
                membersChanged = true;
            }
        }

        /// <summary>
        /// Does nothing for a current member. Otherwise it adds the observation here and removes it
        /// from its old cluster, which marks that cluster modified, then marks this one, so both
        /// get new centroids in the next round.
        /// </summary>
        public void AddObservation(Observation<T> observation)
        {
            if (observation.Cluster != this)
            {
                observations.Add(observation);
                if (observation.Cluster != null)
                {
                    observation.Cluster.RemoveObservation(observation);
                }

                observation.Cluster = this;
                membersChanged = true;
            }
        }

        public Cluster<T> Clone()
        {
            return new Cluster<T>(this);
        }
    }

    /// <summary>
    /// Runs k-means over items added through AddObservation, delegating every domain-specific
    /// calculation to the calculator.
    /// </summary>
    internal class KMeansClusterAlgorithm<T> where T : class, ICloneable
    {
        private IKMeansClusterCalculator<T> calculationProvider;
        private List<Cluster<T>> clusters;
        /// <summary>
        /// Holds every observation ever added; Reset does not clear it.
        /// </summary>
        private ObservationCollection<T> observations = new ObservationCollection<T>();

        public List<Cluster<T>> Clusters
        {
            get { return clusters; }
        }

        public KMeansClusterAlgorithm(IKMeansClusterCalculator<T> calculationProvider)
        {
            if (calculationProvider == null)
            {
                throw new ArgumentNullException("calculationProvider");
            }

            this.calculationProvider = calculationProvider;
        }

        /// <summary>
        /// Each item is stored in a new Observation that holds a clone of it, so later changes to
        /// the caller's object don't reach the clustering.
        /// </summary>
        public void AddObservation(T data)
        {
            if (clusters != null)
            {
                throw new InvalidOperationException("A calculation has been performed, call Reset() before adding more observations.");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            observations.Add(new Observation<T>(data));
        }

        /// <summary>
        /// Only discards the clusters so that AddObservation works again; observations added
        /// earlier stay and take part in the next Execute.
        /// </summary>
        public void Reset()
        {
            clusters = null;
        }

        /// <summary>
        /// Clusters becomes an empty list when k is zero or less, so callers get no clusters rather
        /// than null, and further AddObservation calls still throw.
        /// </summary>
        public void Execute()
        {
            var k = calculationProvider.GetK(observations);
            clusters = new List<Cluster<T>>();

            if (k <= 0)
            {
                // zero clusters!? Get outa here!
                return;
            }

            // create initial clusters and populate them with the observations.
            for (int i = 0; i < k; i++)
            {
                clusters.Add(new Cluster<T>(calculationProvider));
                // The calculator decides which observations start in cluster i; the check below
                // throws if any observation was placed in no initial cluster.
                clusters[i].LoadObservations(calculationProvider.GetInitialClusterMembers(observations, i, k));
            }

            observations.ForEach((o) =>
                {
                    if (o.Cluster == null)
                    {
                        throw new InvalidOperationException("One or more observations are not assigned to an initial cluster.");
                    }
                });


            // perform calculations on initial data (calculate initial centroids, assign initial cluster membership)
            List<Cluster<T>> modifiedClusters = new List<Cluster<T>>(clusters);

            // Each round recomputes centroids only for clusters whose members changed, starting
            // with all of them, then reassigns observations; the loop ends once a full round moves
            // nobody.
            do
            {
                modifiedClusters.ForEach((c) =>
                {
                    c.CalculateCentroid();
                });

                // which observations are closest to which centroids?
                foreach (var observation in observations)
                {
                    var currentCluster = observation.Cluster;
                    Cluster<T> closestCluster = null;
                    double closestDistance = double.MaxValue;

                    foreach (var cluster in clusters)
                    {
                        // Strict less-than keeps the first cluster in list order on equal
                        // distances, and a cluster at double.MaxValue can never be chosen.
                        var distance = calculationProvider.CalculateDistance(cluster.Centroid, observation);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestCluster = cluster;
                        }
                    }

                    // closestCluster stays null when every distance is double.MaxValue, and the
                    // observation then stays where it is.
                    if (closestCluster != null && closestCluster != currentCluster)
                    {
                        closestCluster.AddObservation(observation);
                    }
                }

                // if the observations shifted to new clusters, then repeat the algorithm.
                modifiedClusters = GetModifiedClusters();
            } while (modifiedClusters.Count > 0);

        }

        /// <summary>
        /// Lists the clusters whose membership changed in the last round; an empty list ends
        /// Execute.
        /// </summary>
        private List<Cluster<T>> GetModifiedClusters()
        {
            return clusters.Where((c) => { return c.IsModified; }).ToList();
        }
    }

    /// <summary>
    /// Pairs one data item with the cluster it currently belongs to.
    /// </summary>
    internal class Observation<T> where T : class, ICloneable
    {
        private T data;
        private Cluster<T> cluster;

        public Cluster<T> Cluster
        {
            get { return cluster; }
            set { cluster = value; }
        }

        public T Data
        {
            get { return data; }
        }

        /// <summary>
        /// Stores a clone of data; if T's Clone does not return a T, the as cast leaves Data null.
        /// </summary>
        public Observation(T data)
        {
            this.data = data.Clone() as T;
        }

        /// <summary>
        /// Shares the same data object and leaves Cluster null; ObservationCollection.Clone uses
        /// it.
        /// </summary>
        public Observation(Observation<T> toCopy)
        {
            this.data = toCopy.data;
        }

        internal Observation<T> Clone()
        {
            return new Observation<T>(this);
        }
    }
}
