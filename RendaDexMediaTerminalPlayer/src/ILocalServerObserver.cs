/*
 * Declares the contract a player implements: playback and window control, loading and stopping
 * regular and text programs, running actions, and reporting element status and program state.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.Terminal.Player
{
    interface ILocalServerObserver
    {
        void Play();
        void Stop();
        void Pause();
        void Reset();
        void Start();
        void PlayerClose();
        void BringPlayerToFront();
        bool PlayerVisible { get; set; }
        /// <summary>
        /// Data arrives as an untyped Object, so implementers must check or cast it themselves.
        /// </summary>
        void SetProgram(Object data);
        void StopProgram();
        void SetTextProgram(Object data);
        void DoAction(ActionData data);
        void StopTextProgram();
        List<ElementStatus> GetPlayerStatus();
        string GetProgramState();
        void Exit();
    }
}
