// The namespaces that src imports (GUITownPanel.cs, GUITrainPanel.cs, CityGrid.cs) and that hold no
// type of their own.
namespace Constants { }
namespace Planning { }
