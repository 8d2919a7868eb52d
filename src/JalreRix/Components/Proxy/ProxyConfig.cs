namespace JalreRix.Components.Proxy
{
    internal class ProxyConfig
    {
        int port;
        string server = "";
        string method = "";
        string pass = "";


        // 新的带DNS配置的模板
        private string shadowsocksTemplate = """
                        {{
                          "dns": {{
                            "servers": [
                              {{
                                "type": "https",
                                "tag": "dns_proxy",
                                "server": "1.1.1.1",
                                "detour": "proxy"
                              }}
                            ],
                            "final": "dns_proxy",
                            "strategy": "ipv4_only"
                          }},
                          "inbounds": [
                            {{
                              "type": "tun",
                              "mtu": 9000,
                              "address": [
                                "172.18.0.1/30",
                                "fdfe:dcba:9876::1/126"
                              ],
                              "auto_route": true,
                              "strict_route": true,
                              "stack": "gvisor",
                              "sniff": true
                            }}
                          ],
                          "outbounds": [
                            {{
                              "type": "shadowsocks",
                              "tag": "proxy",
                              "server": "{0}",
                              "server_port": {1},
                              "method": "{2}",
                              "password": "{3}"
                            }},
                            {{
                              "type": "direct",
                              "tag": "direct"
                            }}
                          ],
                          "route": {{
                            "rules": [
                              {{
                                "action": "sniff"
                              }},
                              {{
                                "protocol": "dns",
                                "action": "hijack-dns"
                              }},
                              {{
                                "ip_is_private": true,
                                "outbound": "direct"
                              }},
                              {{
                                "domain_keyword": ["staging.service-one.example", "status.service-two.example"],
                                "outbound": "direct"
                              }}
                            ],
                            "final": "proxy",
                            "auto_detect_interface": true
                          }}
                        }}
                        """;

        // 新的带DNS配置的socks5模板
        private string socksTemplate = "{{\r\n  \"dns\": {{\r\n    \"final\": \"dns_proxy\",\r\n    \"independent_cache\": true,\r\n    \"strategy\": \"ipv4_only\",\r\n    \"rules\": [\r\n      {{\r\n        \"domain\": [\r\n          \"{0}\",\r\n          \"dns.google\",\r\n          \"1.1.1.1\"\r\n        ],\r\n        \"server\": \"dns-direct\"\r\n      }},\r\n      {{\r\n        \"outbound\": [\r\n          \"any\"\r\n        ],\r\n        \"server\": \"dns-direct\"\r\n      }}\r\n    ],\r\n    \"servers\": [\r\n        {{\r\n          \"type\": \"https\",\r\n          \"tag\": \"dns_proxy\",\r\n          \"server\": \"1.1.1.1\",\r\n          \"detour\": \"proxy\"\r\n        }},\r\n      {{\r\n        \"address\": \"rcode://success\",\r\n        \"tag\": \"dns-block\"\r\n      }},\r\n      {{\r\n        \"address\": \"local\",\r\n        \"detour\": \"direct\",\r\n        \"tag\": \"dns-local\"\r\n      }},\r\n      {{\r\n        \"address\": \"local\",\r\n        \"address_resolver\": \"dns-local\",\r\n        \"detour\": \"direct\",\r\n        \"strategy\": \"prefer_ipv4\",\r\n        \"tag\": \"dns-direct\"\r\n      }},\r\n      {{\r\n        \"address\": \"https://dns.google/dns-query\",\r\n        \"address_resolver\": \"dns-direct\",\r\n        \"strategy\": \"prefer_ipv4\",\r\n        \"tag\": \"dns-remote\"\r\n      }}\r\n    ]\r\n  }},\r\n\"inbounds\": [\r\n  {{\r\n    \"type\": \"tun\",\r\n    \"mtu\": 9000,\r\n    \"address\": [\r\n      \"172.18.0.1/30\",\r\n      \"fdfe:dcba:9876::1/126\"\r\n    ],\r\n    \"auto_route\": true,\r\n    \"strict_route\": true,\r\n    \"stack\": \"gvisor\",\r\n    \"sniff\": true\r\n  }}\r\n],\r\n  \"outbounds\": [\r\n    {{\r\n      \"domain_strategy\": \"prefer_ipv4\",\r\n      \"password\": \"{3}\",\r\n      \"server\": \"{0}\",\r\n      \"server_port\": {1},\r\n      \"username\": \"{2}\",\r\n      \"version\": \"5\",\r\n      \"tag\": \"proxy\",\r\n      \"type\": \"socks\"\r\n    }},\r\n    {{\r\n      \"tag\": \"direct\",\r\n      \"type\": \"direct\"\r\n    }}\r\n  ],\r\n  \"route\": {{\r\n    \"auto_detect_interface\": true,\r\n    \"rules\": [\r\n      {{\r\n        \"action\": \"hijack-dns\",\r\n        \"port\": [\r\n          53\r\n        ]\r\n      }},\r\n      {{\r\n        \"action\": \"hijack-dns\",\r\n        \"protocol\": [\r\n          \"dns\"\r\n        ]\r\n      }},\r\n      {{\r\n         \"domain\": [\"relay.service-three.example\"],\r\n         \"outbound\": \"proxy\"\r\n      }},\r\n        {{\r\n          \"domain_keyword\": [\"staging.service-one.example\", \"status.service-two.example\"],\r\n          \"outbound\": \"direct\"\r\n        }},\r\n      {{\r\n        \"action\": \"reject\",\r\n        \"ip_cidr\": [\r\n          \"224.0.0.0/3\",\r\n          \"ff00::/8\"\r\n        ],\r\n        \"source_ip_cidr\": [\r\n          \"224.0.0.0/3\",\r\n          \"ff00::/8\"\r\n        ]\r\n      }}\r\n    ]\r\n  }}\r\n}}";

        // 备用shadowsocks模板
        private string backupShadowsocksTemplate = """
                {{
                  "dns": {{
                    "servers": [
                      {{
                        "type": "https",
                        "tag": "dns_proxy",
                        "server": "1.1.1.1",
                        "detour": "proxy"
                      }}
                    ],
                    "final": "dns_proxy",
                    "strategy": "prefer_ipv4"
                  }},
                  "inbounds": [
                  {{
                    "address": ["172.18.0.1/30", "fdfe:dcba:9876::1/126"],
                    "route_address": ["0.0.0.0/1", "128.0.0.0/1", "::/1", "8000::/1"],
                    "route_exclude_address": [
                      "192.168.0.0/16",
                      "10.0.0.0/8",
                      "172.16.0.0/12",
                      "fc00::/7"
                    ],
                    "auto_route": true,
                    "strict_route": true,
                    "stack": "system",
                    "type": "tun"
                  }},

                  {{
                    "listen": "127.0.0.1",
                    "listen_port": 2333,
                    "tag": "mixed-in",
                    "type": "mixed",
                    "users": []
                  }}
                ],
                  "outbounds": [
                    {{
                      "type": "shadowsocks",
                      "tag": "proxy",
                      "server": "{0}",
                      "server_port": {1},
                      "method": "{2}",
                      "password": "{3}"
                    }},
                    {{
                      "type": "direct",
                      "tag": "direct"
                    }}
                  ],
                  "route": {{
                    "rules": [
                      {{
                        "action": "sniff"
                      }},
                      {{
                        "protocol": "dns",
                        "action": "hijack-dns"
                      }},
                      {{
                        "ip_is_private": true,
                        "outbound": "direct"
                      }},
                      {{
                        "domain_keyword": ["staging.service-one.example", "status.service-two.example"],
                        "outbound": "direct"
                      }}
                    ],
                    "final": "proxy",
                    "auto_detect_interface": true
                  }}
                }}
                """;

        // 备用socks5模板
        private string backupSocksTemplate = "{{\r\n  \"dns\": {{\r\n    \"final\": \"dns_proxy\",\r\n    \"independent_cache\": true,\r\n    \"strategy\": \"prefer_ipv4\",\r\n    \"rules\": [\r\n      {{\r\n        \"domain\": [\r\n          \"{0}\",\r\n          \"dns.google\",\r\n          \"1.1.1.1\"\r\n        ],\r\n        \"server\": \"dns-direct\"\r\n      }},\r\n      {{\r\n        \"outbound\": [\r\n          \"any\"\r\n        ],\r\n        \"server\": \"dns-direct\"\r\n      }}\r\n    ],\r\n    \"servers\": [\r\n        {{\r\n          \"type\": \"https\",\r\n          \"tag\": \"dns_proxy\",\r\n          \"server\": \"1.1.1.1\",\r\n          \"detour\": \"proxy\"\r\n        }},\r\n      {{\r\n        \"address\": \"rcode://success\",\r\n        \"tag\": \"dns-block\"\r\n      }},\r\n      {{\r\n        \"address\": \"local\",\r\n        \"detour\": \"direct\",\r\n        \"tag\": \"dns-local\"\r\n      }},\r\n      {{\r\n        \"address\": \"local\",\r\n        \"address_resolver\": \"dns-local\",\r\n        \"detour\": \"direct\",\r\n        \"strategy\": \"prefer_ipv4\",\r\n        \"tag\": \"dns-direct\"\r\n      }},\r\n      {{\r\n        \"address\": \"https://dns.google/dns-query\",\r\n        \"address_resolver\": \"dns-direct\",\r\n        \"strategy\": \"prefer_ipv4\",\r\n        \"tag\": \"dns-remote\"\r\n      }}\r\n    ]\r\n  }},\r\n  \"inbounds\": [\r\n\r\n  {{\r\n    \"address\": [\"172.18.0.1/30\", \"fdfe:dcba:9876::1/126\"],\r\n    \"route_address\": [\"0.0.0.0/1\", \"128.0.0.0/1\", \"::/1\", \"8000::/1\"],\r\n    \"route_exclude_address\": [\r\n      \"192.168.0.0/16\",\r\n      \"10.0.0.0/8\",\r\n      \"172.16.0.0/12\",\r\n      \"fc00::/7\"\r\n    ],\r\n    \"auto_route\": true,\r\n    \"strict_route\": true,\r\n    \"stack\": \"gvisor\",\r\n    \"type\": \"tun\"\r\n  }},\r\n\r\n  {{\r\n    \"listen\": \"127.0.0.1\",\r\n    \"listen_port\": 2333,\r\n    \"tag\": \"mixed-in\",\r\n    \"type\": \"mixed\",\r\n    \"users\": []\r\n  }}\r\n],\r\n\r\n  \"outbounds\": [\r\n    {{\r\n      \"domain_strategy\": \"prefer_ipv4\",\r\n      \"password\": \"{3}\",\r\n      \"server\": \"{0}\",\r\n      \"server_port\": {1},\r\n      \"username\": \"{2}\",\r\n      \"version\": \"5\",\r\n      \"tag\": \"proxy\",\r\n      \"type\": \"socks\"\r\n    }},\r\n    {{\r\n      \"tag\": \"direct\",\r\n      \"type\": \"direct\"\r\n    }}\r\n  ],\r\n  \"route\": {{\r\n    \"auto_detect_interface\": true,\r\n    \"rules\": [\r\n      {{\r\n        \"action\": \"hijack-dns\",\r\n        \"port\": [\r\n          53\r\n        ]\r\n      }},\r\n      {{\r\n        \"action\": \"hijack-dns\",\r\n        \"protocol\": [\r\n          \"dns\"\r\n        ]\r\n      }},\r\n      {{\r\n         \"domain\": [\"relay.service-three.example\"],\r\n         \"outbound\": \"proxy\"\r\n      }},\r\n        {{\r\n          \"domain_keyword\": [\"staging.service-one.example\", \"status.service-two.example\"],\r\n          \"outbound\": \"direct\"\r\n        }},\r\n      {{\r\n        \"action\": \"reject\",\r\n        \"ip_cidr\": [\r\n          \"224.0.0.0/3\",\r\n          \"ff00::/8\"\r\n        ],\r\n        \"source_ip_cidr\": [\r\n          \"224.0.0.0/3\",\r\n          \"ff00::/8\"\r\n        ]\r\n      }}\r\n    ]\r\n  }}\r\n}}";

        public string GenerateSSConfig(string server, int port, string method, string pass)
        {
            // In the result, the route rules run in order. Sniff comes first so that later rules
            // can match on the detected protocol or domain. DNS traffic is then hijacked to the
            // internal resolver, private IPs and the keyword list go direct, and anything left
            // falls to the "final" outbound, proxy. DNS answers are limited to IPv4 by ipv4_only.
            return string.Format(shadowsocksTemplate, server, port, method, pass);
        }
        public string GenerateS5Config(string server, int port, string username, string pass)
        {
            return string.Format(socksTemplate, server, port, username, pass);
        }

    }
}
