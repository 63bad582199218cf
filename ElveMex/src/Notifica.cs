/*
 * Carries one notification: its id, thermostat, error text, suggested action and timestamp.
 */
using System;

namespace ElveMex
{
  public class Notifica
  {
    public String Id { get; set; }
    public String Termostato { get; set; }
    public String Errore { get; set; }
    public String WhatToDo { get; set; }

    public Int64 Timestamp { get; set; }
  }

}
