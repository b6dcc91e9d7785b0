// MongoDbManager keeps its database handle in a static field (the last manager built wins), so tests
// that each build a manager on their own database must not run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
