/*
 * Declares an empty attribute derived from Unity's PropertyAttribute, carrying no data of its own.
 */
using UnityEngine;

public class SeniorDieIdAttribute : PropertyAttribute { }
