# chats: halloween
VAR HalloweenContact = true
VAR PatreonMode = false

=== routeHalloween ===
= halloween1
#chat: halloween
Hello from halloween. #sp: speaker
halloween0_0 #ph: speaker
-> wait

= wait
#chat: halloween
To be continued...
-> wait
