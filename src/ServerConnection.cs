/*
 * Specializes WWWConnection for ServerMessage payloads without adding members.
 */
using System.Runtime.CompilerServices;
using OBDALIA.Renrevel;
using UnityEngine;

public class ServerConnection : WWWConnection<ServerMessage>, IServerConnection<ServerMessage>
{
}
