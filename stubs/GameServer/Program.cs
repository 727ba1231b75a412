// A stand-in for the game's server. Options (all optional):
//   --urls http://127.0.0.1:8000   where it listens
//   --latest_version 1.0.0         the newest build; older ones are told an update is available
//   --min_version 1.0.0            the oldest build allowed; older ones get 426 on every request
//   --release_notes TEXT  --download_page URL  --download_url URL
GameServer.StandInServer.Create(args).Run();
