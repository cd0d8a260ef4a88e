/*
 * Serializable wrapper that exposes an optional ice block prefab field.
 */
using System;
using Gamelogic.Extensions;

namespace ObveRio.LinkedMask.Test
{
  [Serializable]
  public class TestOptionalIceBlock : Optional<TestIceBlock>
  {
  }
}
