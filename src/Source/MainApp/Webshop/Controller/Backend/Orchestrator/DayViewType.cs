namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>What the printable day view lists: the day's tandem slots or its courses.</summary>
public enum Type { Tandem, Course }
