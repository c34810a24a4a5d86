/*
 * Parameterless delegate that returns bool; unlike the generic System.Predicate<T>, it takes no
 * argument.
 */
using System;

public delegate bool Predicate();
