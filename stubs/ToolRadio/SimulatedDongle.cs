// Device stand-in for the radio dongle and the tools within its reach, which are not in this
// repository. It only simulates; no real radio is involved.
using System;
using System.Collections.Generic;
using RenteVia;

namespace ToolRadio
{
    /// <summary>
    /// Carries each frame to the tool whose pipe address it names. A frame for a tool that is not
    /// present gets no answer at all.
    /// </summary>
    public sealed class SimulatedDongle
    {
        private readonly Dictionary<string, SimulatedTool> _tools = new Dictionary<string, SimulatedTool>();

        public SimulatedDongle(IEnumerable<int> toolIds)
        {
            foreach (var toolId in toolIds)
            {
                _tools[BitConverter.ToString(PipeAddresses.AddressBytes(toolId))] = new SimulatedTool(toolId);
            }
        }

        /// <summary>
        /// Sends one frame and returns what the addressed tool answers, or null for silence.
        /// </summary>
        public byte[] Transmit(byte[] frame)
        {
            if (frame.Length < ESBHeader.ESBHeaderLength)
            {
                return null;
            }

            var pipeAddress = BitConverter.ToString(frame, (int)ESBHeader.ESBPacketOffset.PipeAddress4MSB, PipeAddresses.AddressBytes(0).Length);

            return _tools.TryGetValue(pipeAddress, out var tool) ? tool.Answer(frame) : null;
        }
    }
}
