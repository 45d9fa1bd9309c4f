/*
 * Entry point: passes the command-line arguments to a new Application, then calls Run.
 */
using MainApp;

new Application(args).Run();
