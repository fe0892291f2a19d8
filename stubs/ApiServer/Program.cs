ZenroDor.ApiServer.StubApi.Create(args).Run();
