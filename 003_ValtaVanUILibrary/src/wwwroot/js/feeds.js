// The GetStream feed functions that Adapters/GetStreamAdapter.cs calls (written with the feed work).
