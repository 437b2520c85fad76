/*
 * Builds the configured example application from the arguments, then runs it.
 */
using Example;

var app = new ExemploSetup(args).ConfigureAndBuildApplication();
app.Run();
