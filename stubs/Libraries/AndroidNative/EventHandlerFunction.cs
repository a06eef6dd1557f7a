// Stands in for the Android native plug-in's EventHandlerFunction: a listener of an event that carries no data.
public delegate void EventHandlerFunction();
