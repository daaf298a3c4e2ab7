// The test classes start whole mobile servers in this process; a server keeps some state in statics (the ASP.NET
// host, the reply serializers' streaming flags), so two may not start or run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
