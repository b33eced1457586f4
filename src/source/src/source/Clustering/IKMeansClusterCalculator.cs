/*
 * Contract for k-means clustering over observations of a cloneable type: choosing k, computing
 * centroids, measuring distance and seeding initial clusters.
 */
using System;

namespace DateExtractor.Clustering
{
	interface IKMeansClusterCalculator<T> where T : class, ICloneable
	{
		int GetK(ObservationCollection<T> observations);
		object CalculateCentroid(ObservationCollection<T> observations);
		double CalculateDistance(object centroid, Observation<T> observation);
	
		ObservationCollection<T> GetInitialClusterMembers(ObservationCollection<T> observations,int k, int totalClusterCount);
	}
}
