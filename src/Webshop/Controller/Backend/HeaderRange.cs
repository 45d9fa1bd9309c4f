namespace MainApp.Webshop.Controller.Backend;

/// <summary>How far the calendar header's buttons step: a week (with a start and an end date) or a month.</summary>
public enum HeaderRange { Week, Month }

/// <summary>Which way a header button steps: forward or back.</summary>
public enum HeaderDirection { Addition, Removal }
