// Stand-in server for the Fleethub (MivoNix) server of 002 and the analytics web function of 007:
// listens on 127.0.0.1 (--urls http://127.0.0.1:PORT, default port 5080), keeps everything in memory.
StandInServer.StandIn.Build(args).Run();
