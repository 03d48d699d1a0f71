using Xunit;

// The engine stand-in is one static world: tests that start the game run one at a time.
[CollectionDefinition("game", DisableParallelization = true)]
public class GameCollection { }
