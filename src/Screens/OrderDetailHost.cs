namespace WeldeFen.Screens;

using System;

using Garvora.Core.Models;

/// <summary>
/// Action callbacks the detail view invokes instead of its own chrome navigation.
/// </summary>
public sealed record OrderDetailHost(
    Action OnClose,
    Action<OrderSummary>? OnAddItems = null,
    Action<OrderSummary>? OnCancel = null,
    Action<OrderSummary>? OnShowBill = null,
    Action<OrderSummary>? OnTransfer = null,
    Action<OrderSummary>? OnAccept = null,
    Action<OrderSummary>? OnReject = null,
    bool ServeFlow = false,
    Action<OrderSummary>? OnPay = null,
    Action<OrderSummary>? OnMarkPaid = null);
