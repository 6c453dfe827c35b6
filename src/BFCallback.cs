/*
 * Defines a callback type that receives one LitJson JsonData value.
 */
using LitJson;

public delegate void BFCallback(JsonData data);
